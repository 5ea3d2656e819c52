using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Информация о вложенном семействе (Nested Family)
    /// </summary>
    public class NestedFamilyInfo
    {
        /// <summary>Имя вложенного семейства</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>Shared или Non-Shared вложенное семейство?</summary>
        public bool IsShared { get; set; }

        /// <summary>Отображается в спецификации?</summary>
        public bool IncludeInSchedule { get; set; }
    }
}
