namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Серьезность нарушения
    /// </summary>
    public enum ViolationSeverity
    {
        /// <summary>Ошибка</summary>
        Error,

        /// <summary>Предупреждение</summary>
        Warning
    }
}
