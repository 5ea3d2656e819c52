/*
 * Holds the table of Revit part types allowed for each MEP category, plus helpers that turn a
 * category into its rule code and a part type into a Russian label. Each category key maps to an
 * array of PartTypeRule entries. Every entry within one category carries the same code, so a
 * category with several allowed part types, such as duct fittings or mechanical equipment, reports
 * them all under one code. GetRuleId repeats those codes in its own switch instead of reading the
 * dictionary, so the two must be changed together when a category is added. PartType.Undefined is
 * the value the rule descriptions call 'вставляется', and GetPartTypeName renders it the same way.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace FamiliesInfo.Rules
{
    /// <summary>
    /// Правила для типов деталей (Part Type)
    /// </summary>
    public static class DetailTypeRules
    {
        // Разрешённые типы деталей по категориям
        public static readonly Dictionary<BuiltInCategory, PartTypeRule[]> AllowedPartTypes =
            new()
            {
                // =============================================
                // ВОЗДУХОВОДЫ
                // =============================================

                // Арматура воздуховодов - ТОЛЬКО ВСТАВЛЯЕТСЯ
                [BuiltInCategory.OST_DuctAccessory] = new[]
                {
                    new PartTypeRule(PartType.Undefined, "D01",
                        "Арматура воздуховодов должна иметь тип детали 'вставляется'")
                },

                // Воздухораспределители - ТОЛЬКО НОРМАЛЬНЫЙ
                [BuiltInCategory.OST_DuctTerminal] = new[]
                {
                    new PartTypeRule(PartType.Normal, "D02",
                        "Воздухораспределители должны иметь тип детали 'нормальный'")
                },

                // =============================================
                // ОБОРУДОВАНИЕ ОВ
                // =============================================

                // Одна запись для обоих условий с одинаковым ID
                [BuiltInCategory.OST_MechanicalEquipment] = new[]
                {
                    // Правило для НОРМАЛЬНОГО (центробежные, напольные и т.д.)
                    new PartTypeRule(PartType.Normal, "D03",
                        "Оборудование ОВ: нормальный для центробежных/напольных"),

                    // Правило для ВСТАВЛЯЕТСЯ (канальные, крышные и т.д.)
                    new PartTypeRule(PartType.Undefined, "D03",
                        "Оборудование ОВ: вставляется для канальных/крышных")
                },

                // =============================================
                // СОЕДИНИТЕЛЬНЫЕ ДЕТАЛИ ВОЗДУХОВОДОВ
                // =============================================

                [BuiltInCategory.OST_DuctFitting] = new[]
                {
                    new PartTypeRule(PartType.Cross, "D04", "Крестовина"),
                    new PartTypeRule(PartType.Union, "D04", "Сочленение"),
                    new PartTypeRule(PartType.Cap, "D04", "Заглушка"),
                    new PartTypeRule(PartType.Elbow, "D04", "Отвод"),
                    new PartTypeRule(PartType.Transition, "D04", "Переход"),
                    new PartTypeRule(PartType.Tee, "D04", "Тройник"),
                    new PartTypeRule(PartType.TapAdjustable, "D04", "Врезка регулируемая"),
                    new PartTypeRule(PartType.TapPerpendicular, "D04", "Врезка перпендикулярная"),
                },


                // =============================================
                // ТРУБОПРОВОДЫ
                // =============================================

                // Арматура трубопроводов - ТОЛЬКО ВСТАВЛЯЕТСЯ
                [BuiltInCategory.OST_PipeAccessory] = new[]
                {
                    new PartTypeRule(PartType.Undefined, "D05",
                        "Арматура трубопроводов должна иметь тип детали 'вставляется'")
                },

                // Соединительные детали труб - С ПАТРУБКАМИ
                [BuiltInCategory.OST_PipeFitting] = new[]
                {
                    new PartTypeRule(PartType.Cross, "D07", "Крестовина"),
                    new PartTypeRule(PartType.Union, "D07", "Сочленение"),
                    new PartTypeRule(PartType.Cap, "D07", "Заглушка"),
                    new PartTypeRule(PartType.Elbow, "D07", "Отвод"),
                    new PartTypeRule(PartType.Transition, "D07", "Переход"),
                    new PartTypeRule(PartType.Tee, "D07", "Тройник"),
                    new PartTypeRule(PartType.SpudAdjustable, "D07", "Соединительный патрубок регулируемый"),
                    new PartTypeRule(PartType.SpudPerpendicular, "D07", "Соединительный патрубок перпендикулярный"),
                    new PartTypeRule(PartType.MultiPort, "D07", "Мультипорт (фланцы)")
                },

                // =============================================
                // САНТЕХНИЧЕСКИЕ ПРИБОРЫ
                // =============================================

                // Сантехнические приборы - НОРМАЛЬНЫЙ
                [BuiltInCategory.OST_PlumbingFixtures] = new[]
                {
                    new PartTypeRule(PartType.Normal, "D08",
                        "Сантехнические приборы должны иметь тип детали 'нормальный'")
                },

                // Спринклеры - НОРМАЛЬНЫЙ
                [BuiltInCategory.OST_Sprinklers] = new[]
                {
                    new PartTypeRule(PartType.Normal, "D09",
                        "Спринклеры должны иметь тип детали 'нормальный'")
                }
            };

        /// <summary>
        /// Resolves the code by a fixed switch rather than by looking up AllowedPartTypes. For
        /// example, OST_PipeFitting gives "D07", and a category with no arm, such as
        /// OST_ElectricalEquipment, falls through to "D00".
        /// </summary>
        public static string GetRuleId(BuiltInCategory category)
        {
            // Each arm mirrors the RuleId used for the same key in AllowedPartTypes; if a category
            // is added to only one of them, the two will report different codes.
            return category switch
            {
                BuiltInCategory.OST_DuctAccessory => "D01",
                BuiltInCategory.OST_DuctTerminal => "D02",
                BuiltInCategory.OST_MechanicalEquipment => "D03",
                BuiltInCategory.OST_DuctFitting => "D04",
                BuiltInCategory.OST_PipeAccessory => "D05",
                BuiltInCategory.OST_PipeFitting => "D07",
                BuiltInCategory.OST_PlumbingFixtures => "D08",
                BuiltInCategory.OST_Sprinklers => "D09",
                _ => "D00"
            };
        }

        /// <summary>
        /// Turns a Revit PartType into the Russian label used in messages. Any enum value without
        /// an arm falls back to its enum name through ToString, so the result is never null.
        /// </summary>
        public static string GetPartTypeName(PartType partType)
        {
            // Undefined reads "Вставляется", matching how the descriptions in AllowedPartTypes
            // name the inserted part type.
            return partType switch
            {
                PartType.Normal => "Нормальный",
                PartType.Elbow => "Отвод",
                PartType.Cross => "Крестовина",
                PartType.Union => "Соединение",
                PartType.Cap => "Заглушка",
                PartType.Transition => "Переход",
                PartType.Tee => "Тройник",
                PartType.MultiPort => "Мультипорт",
                PartType.TapAdjustable => "Врезка регулируемая",
                PartType.TapPerpendicular => "Врезка перпендикулярная",
                PartType.SpudAdjustable => "Патрубок регулируемый",
                PartType.SpudPerpendicular => "Патрубок перпендикулярный",
                PartType.Undefined => "Вставляется",
                _ => partType.ToString()
            };
        }
    }

    /// <summary>
    /// Правило для типа детали
    /// </summary>
    public class PartTypeRule
    {
        /// <summary>
        /// The part type this entry permits for the category it is listed under.
        /// </summary>
        public PartType PartType { get; }
        /// <summary>
        /// This code is shared by every entry of one category, e.g. "D04" for all duct fitting
        /// entries, so it does not identify a single entry.
        /// </summary>
        public string RuleId { get; }
        /// <summary>
        /// Russian text for the entry; for fittings it is just the part type's name.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// All three properties are get-only and assigned only here, so an entry cannot change
        /// after it is built.
        /// </summary>
        public PartTypeRule(PartType partType, string ruleId, string description)
        {
            PartType = partType;
            RuleId = ruleId;
            Description = description;
        }
    }
}
