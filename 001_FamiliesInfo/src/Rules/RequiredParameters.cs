using System.Collections.Generic;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Список обязательных параметров и их требований.
    /// </summary>
    public static class RequiredParameters
    {
        #region Универсальные параметры для всех разделов

        /// <summary>
        /// Обязательные параметры, требуемые для всех семейств MEP.
        /// </summary>
        public static readonly List<ParameterRequirement> BaseParameters =
        [
            new("GP_Единица измерения", true, true),
            new("GP_Наименование", true, true),
            new("GP_Обозначение", true, true)
        ];

        /// <summary>
        /// Параметры для семейств раздела ОВ (вентилсистемы, клапаны).
        /// </summary>
        public static readonly List<ParameterRequirement> HvacEquipmentParameters =
        [
            new("GP_Мощность", true, false),      // Может быть несколько
            new("GP_Расход воздуха", true, false) // Вентилсистемы
        ];

        /// <summary>
        /// Параметры соединительных деталей воздуховодов (отводы, переходы, тройники).
        /// </summary>
        public static readonly List<ParameterRequirement> DuctFittingParameters =
        [
            new("GP_Тип присоединения", true, false) // Врезка, ПП-ПП, Фланец, Хомут
        ];

        /// <summary>
        /// Параметры воздухораспределителей.
        /// </summary>
        public static readonly List<ParameterRequirement> AirTerminalParameters =
        [
            new("GP_Расход воздуха", true, false) // Расчет по категории или помещению
        ];

        /// <summary>
        /// Параметры соединительных деталей трубопроводов.
        /// </summary>
        public static readonly List<ParameterRequirement> PipeFittingParameters =
        [
            new("GP_Тип присоединения", true, false) // Резьба, Сварка, Фланец
        ];

        /// <summary>
        /// Параметры сантехнических приборов.
        /// </summary>
        public static readonly List<ParameterRequirement> PlumbingFixtureParameters =
        [
            new("GP_Расход воды холодной", true, false), // По СП 30
            new("GP_Расход воды горячей", true, false),
            new("GP_Расход стоков", true, false)
        ];

        /// <summary>
        /// Параметры спринклеров.
        /// </summary>
        public static readonly List<ParameterRequirement> SprinklerParameters =
        [
            new("GP_Интенсивность орошения", true, false),
            new("GP_Радиус орошения", true, false)
        ];

        /// <summary>
        /// Параметры электросиловых семейств.
        /// </summary>
        public static readonly List<ParameterRequirement> ElectricalParameters =
        [
            new("GP_Количество", true, false),
            new("Р1_Сортировка", true, false)
        ];

        /// <summary>
        /// Параметры слаботочных семейств.
        /// </summary>
        public static readonly List<ParameterRequirement> LowCurrentParameters =
        [
            new("Р1_Рабочий набор", true, false),
            new("Р1_Сортировка", true, false),
            new("GP_Масса_текст", true, false)
        ];

        /// <summary>
        /// Параметры ТИПОВ семейств раздела ОВ (код, масса).
        /// </summary>
        public static readonly List<ParameterRequirement> HvacTypeParameters =
        [
            new("GP_Код оборудования", true, false),
            new ("GP_Масса", true, false)
        ];

        /// <summary>
        /// Параметры ЭКЗЕМПЛЯРОВ семейств раздела ОВ (количество, сортировка, группирование, этаж, секция).
        /// </summary>
        public static readonly List<ParameterRequirement> HvacInstanceParameters =
        [
            new("GP_Количество_Новый", true, false),
             new("Р1_Сортировка_Новый", true, false),
            new("Р1_Группирование", true, false),
            new("GP_Этаж", true, false),
            new("Р1_Секция", true, false)
        ];

        /// <summary>
        /// Дополнительные параметры раздела оборудования (если заполнены, проверяются).
        /// </summary>
        public static readonly List<ParameterRequirement> EquipmentAdditionalParameters =
        [
            new("Р1_Мощность", false, false),
            new("Р1_Напряжение", false, false)
        ];

        /// <summary>
        /// Дополнительные параметры для всех семейств.
        /// </summary>
        public static readonly ParameterRequirement MassParameter =
            new("GP_Масса", false, true); // Опциональный, но если заполнен - округление

        /// <summary>
        /// Пороговое значение массы в кг для округления.
        /// </summary>
        public const double MassThresholdKg = 30.0;
        #endregion
    }
}
