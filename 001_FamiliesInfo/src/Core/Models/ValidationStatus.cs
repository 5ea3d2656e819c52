namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Статус валидации семейства
    /// </summary>
    public enum ValidationStatus
    {
        /// <summary>Ожидает проверки</summary>
        Pending,

        /// <summary>Проверяется</summary>
        InProgress,

        /// <summary>Нарушений нет</summary>
        Valid,

        /// <summary>Есть только предупреждения</summary>
        ValidWithWarnings,

        /// <summary>Есть нарушения</summary>
        Invalid,

        /// <summary>Проверка не выполнена</summary>
        Error
    }
}
