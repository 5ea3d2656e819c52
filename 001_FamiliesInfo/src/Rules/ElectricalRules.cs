using System.Collections.Generic;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Правила привязки для категорий Электрика (Low Voltage).
    /// </summary>
    public static class ElectricalRules
    {

        /// <summary>
        /// Категории, относящиеся к слаботочке.
        /// </summary>
        public static readonly HashSet<int> LowCurrentCategories = new()
        {
            -2008081,  // OST_CommunicationDevices
            -2008083,  // OST_DataDevices
            -2008085,  // OST_FireAlarmDevices
            -2008079   // OST_SecurityDevices
        };

        #region Короба
        /// <summary>
        /// ServiceZoneParameter below has the same text as PlumbingRules.ServiceZoneParameter and
        /// an entry of GeometryRules.ServiceZoneParameterNames. Renaming one without the others
        /// makes them differ. LowCurrentCategories stores category ids as plain ints, not as
        /// BuiltInCategory values.
        /// </summary>
        public static readonly string CableTrayDiameterParameter = "Р1_Диаметр короба";
        #endregion

        #region Размещение

        /// <summary>
        /// Параметр углового размещения семейства.
        /// </summary>
        public static readonly string FamilyRotationAngleParameter = "Р1_Угол поворота семейства";

        /// <summary>
        /// Параметр углового размещения зоны обслуживания.
        /// </summary>
        public static readonly string ServiceZoneParameter = "Р1_Зона обслуживания";

        #endregion

        #region Классификация по ключевым словам

        /// <summary>
        /// Ключевые слова для идентификации устройств пожарной сигнализации.
        /// </summary>
        public static readonly string[] FireAlarmKeywords = { "извещател", "пожарн", "датчик дым", "датчик тепл", "fire alarm", "smoke detector", "heat detector" };
        /// <summary>
        /// Ключевые слова для идентификации щитового оборудования.
        /// </summary>
        public static readonly string[] CabinetKeywords = { "щит", "шкаф", "cabinet", "panel", "ВРУ", "ГРЩ", "ЩЭ" };

        /// <summary>
        /// Минимальное количество обязательных типоразмеров для пожарных извещателей.
        /// </summary>
        public const int FireAlarmRequiredTypeCount = 3;

        #endregion
    }

}
