using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace FamiliesInfo.Core.Models
{
    /// <summary>
    /// Допустимые коды категорий по ВИМ
    /// </summary>
    public static class CategoryCodes
    {
        /// <summary>
        /// Допустимые коды категорий
        /// </summary>
        public static readonly HashSet<string> ValidCodes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "АРВ",
            "АРТ",
            "ВЗР",
            "ОБР",
            "СДВ",
            "СДТ",
            "СНП",
            "СПР",
            "ОСВ",
            "ЭЛО",
            "ЭЛП"
        };

        /// <summary>
        /// Соответствие кодов категориям Revit
        /// </summary>
        public static readonly Dictionary<string, BuiltInCategory> CodeToCategory = new Dictionary<string, BuiltInCategory>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "АРВ", BuiltInCategory.OST_DuctAccessory },
            { "АРТ", BuiltInCategory.OST_PipeAccessory },
            { "ВЗР", BuiltInCategory.OST_DuctTerminal },
            { "ОБР", BuiltInCategory.OST_MechanicalEquipment },
            { "СДВ", BuiltInCategory.OST_DuctFitting },
            { "СДТ", BuiltInCategory.OST_PipeFitting },
            { "СНП", BuiltInCategory.OST_PlumbingFixtures },
            { "СПР", BuiltInCategory.OST_Sprinklers },
            { "ОСВ", BuiltInCategory.OST_LightingFixtures },
            { "ЭЛО", BuiltInCategory.OST_ElectricalEquipment },
            { "ЭЛП", BuiltInCategory.OST_ElectricalFixtures }
        };

        /// <summary>
        /// Соответствие категорий Revit кодам (обратный словарь)
        /// </summary>
        public static readonly Dictionary<BuiltInCategory, string> CategoryToCode = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_DuctAccessory, "АРВ" },
            { BuiltInCategory.OST_PipeAccessory, "АРТ" },
            { BuiltInCategory.OST_DuctTerminal, "ВЗР" },
            { BuiltInCategory.OST_MechanicalEquipment, "ОБР" },
            { BuiltInCategory.OST_DuctFitting, "СДВ" },
            { BuiltInCategory.OST_PipeFitting, "СДТ" },
            { BuiltInCategory.OST_PlumbingFixtures, "СНП" },
            { BuiltInCategory.OST_Sprinklers, "СПР" },
            { BuiltInCategory.OST_LightingFixtures, "ОСВ" },
            { BuiltInCategory.OST_ElectricalEquipment, "ЭЛО" },
            { BuiltInCategory.OST_ElectricalFixtures, "ЭЛП" }
        };

        /// <summary>
        /// Допустимые теги по ВИМ
        /// </summary>
        public static readonly HashSet<string> KnownTags = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
        {
            "2D",
            "3D",
            "2У",
            "А",
            "В",
            "ВЖ",
            "Г",
            "ГР",
            "К",
            "КР",
            "Л",
            "О",
            "ОБ",
            "П",
            "ПР",
            "ПТ",
            "РП",
            "СТ",
            "УГО"
        };
    }
}
