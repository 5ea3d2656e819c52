/*
 * Collects plumbing constants: tag and direction parameter names, and a table from nominal
 * diameter to thread diameter with a lookup. The lookup returns false for any diameter not listed;
 * for example, 15 gives 20.955, while 12 gives false and a thread diameter of 0. The file also
 * holds classification name sets for fire protection and for hydronic supply and return, keyword
 * stems for recognising devices by name, and the names of schedule parameters.
 */
using System.Collections.Generic;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Правила привязки для категорий Сантехники.
    /// </summary>
    public static class PlumbingRules
    {
        #region Коллекторы
        /// <summary>
        /// TagsParameter and AutoMepTraceTag are const, so their values are compiled into every
        /// assembly that uses them, and changing them requires rebuilding those assemblies.
        /// </summary>
        public const string TagsParameter = "Р1_Теги";
        public const string AutoMepTraceTag = "AutomaticMEPTrace";
        #endregion
        #region Ревизии
        /// <summary>
        /// This is const, unlike most names in the later regions, which are static readonly fields
        /// read at run time.
        /// </summary>
        public const string DirectionParameter = "Р1_Направление";
        #endregion

        #region Диаметры резьбы и зона обслуживания

        /// <summary>
        /// Карта диаметров труб для получения подходящих значений
        /// </summary>
        public static readonly Dictionary<int, double> ThreadDiameterGOST = new()
        {
            {6, 9.728}, {8, 13.157}, {10, 16.662}, {15, 20.955}, {20, 26.441},
            {25, 33.249}, {32, 41.91}, {40, 47.803}, {50, 59.614},
            {65, 75.184}, {80, 87.884}, {100, 113.03}, {125,  138.43   }, {150, 163.83  }, 
        };

        /// <summary>
        /// Получает подходящий размер резьбы по DN трубы
        /// </summary>
        public static bool TryGetThreadDiameter(int nominalDiameter, out double threadDiameter) => ThreadDiameterGOST.TryGetValue(nominalDiameter, out threadDiameter);

        /// <summary>
        /// Параметр зоны обслуживания.
        /// </summary>
        public const string ServiceZoneParameter = "Р1_Зона обслуживания";
        #endregion

        #region Классификация
        /// <summary>
        /// Классификации систем пожаротушения (водяные).
        /// </summary>
        public static readonly HashSet<string> FireProtectionWetClassifications = new()
        {
            "Fire Protection Wet",
            "Водяная система пожаротушения",
            "FireProtection",
            "Пожаротушение"
        };
        /// <summary>
        /// Классификации систем отопления (подача).
        /// </summary>
        public static readonly HashSet<string> HeatingSupplyClassifications = new()
        {
            "Supply Hydronic",
            "Приточная жидкость",
            "Подача",
            "Supply"
        };

        /// <summary>
        /// Классификации систем отопления (обратка).
        /// </summary>
        public static readonly HashSet<string> HeatingReturnClassifications = new()
        {
            "Return Hydronic",
            "Обратная жидкость",
            "Обратка",
            "Return"
        };
        #endregion

        #region Ключевые слова
        /// <summary>
        /// Stems such as "нагреват" and "отопител" let one substring cover several Russian word
        /// endings, while the Latin entries are whole English words.
        /// </summary>
        public static readonly string[] HeatingDeviceKeywords = {  "радиатор", "конвектор", "отопител", "нагреват", "radiator", "heater", "convector", "теплообменник", "калорифер"  };

        /// <summary>
        /// Russian and English entries sit in one array, so a single pass over it covers names in
        /// both languages.
        /// </summary>
        public static readonly string[] PumpKeywords = {  "насос", "pump", "циркуляц", "circulation"  };



        // Ключевые слова для ОВ (коллекторы для теплых полов, радиаторов)
        public static readonly string[] CollectorKeywords = {  "коллектор", "гребенк", "collector", "manifold"  };

        // Ключевые слова для ВК (ревизии канализации)
        public static readonly string[] RevisionKeywords = { "ревизи", "прочист", "revision", "cleanout" };

        #endregion

        #region Спецификация
        public static readonly string PowerParameter = "Р1_Мощность";
        public static readonly string VoltageParameter = "Р1_Напряжение";
        public static readonly string ThermalPowerParameter = "GP_Тепловая мощность";
        public static readonly string QuantityNewParameter = "GP_Количество_Новый";
        /// <summary>
        /// This holds the same text as HVACRules.VentilationSortParameter, but the two are separate
        /// fields, so renaming one leaves the other unchanged.
        /// </summary>
        public static readonly string SortingNewParameter = "Р1_Сортировка_Новый";
        #endregion
        #region Параметр системы
        /// <summary>
        /// Unlike the other parameter names in this file, this one has no Р1_ or GP_ prefix.
        /// </summary>
        public static readonly string SystemParameter = "Система";
        #endregion

    }
}
