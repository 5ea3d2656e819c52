namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Инженерный раздел (кабинет)
    /// </summary>
    public enum MepDivision
    {
        /// <summary>Не задан (общие правила)</summary>
        None,

        /// <summary>Все разделы</summary>
        All,

        /// <summary>ОВ - Отопление и вентиляция</summary>
        HVAC,

        /// <summary>ВК - Водоснабжение и канализация</summary>
        Plumbing,

        /// <summary>ЭЛ - Электроснабжение</summary>
        Electrical,

        /// <summary>СС - Слаботочные системы</summary>
        LowCurrent
    }
}
