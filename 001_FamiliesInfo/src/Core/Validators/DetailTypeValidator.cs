using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор типа детали для компонентов MEP.
    /// Категории: Арматура воздуховодов, Воздухораспределители, Оборудование,
    /// Соединительные детали воздуховодов, Арматура трубопроводов, Соединительные детали трубопроводов,
    /// Сантехнические приборы, Спринклеры.
    /// Проверка: Part Type соответствует категории.
    /// </summary>
    public class DetailTypeValidator : BaseValidator
    {
        public override string Name => "Тип детали";
        public override string Category => "Тип детали";
        public override int Priority => 40;

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_DuctAccessory,
            BuiltInCategory.OST_DuctTerminal,
            BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_DuctFitting,
            BuiltInCategory.OST_PipeAccessory,
            BuiltInCategory.OST_PipeFitting,
            BuiltInCategory.OST_PlumbingFixtures,
            BuiltInCategory.OST_Sprinklers
        };

        /// <summary>
        /// This is an iterator. DefaultTypeName is written only when the result is enumerated and
        /// the part type is allowed.
        /// </summary>
        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            if (!familyInfo.Category.HasValue)
                yield break;

            var category = familyInfo.Category.Value;

            // Проверяем, есть ли правила для этой категории
            if (!DetailTypeRules.AllowedPartTypes.TryGetValue(category, out var allowedTypes))
                yield break;

            // Получаем Part Type из семейства
            var actualPartType = GetPartType(familyDoc, familyInfo);
            
            // A null here comes from any of these: no part type parameter, an exception while
            // reading, or a category with no fallback value. In every case the result is a
            // Warning, not an Error.
            if (!actualPartType.HasValue)
            {
                // Тип детали не определён - возможно семейство не имеет параметра Part Type
                var ruleId = DetailTypeRules.GetRuleId(category);
                yield return Warning(ruleId, "Тип детали",
                    $"Не удалось определить тип детали семейства",
                    null);
                yield break;
            }

            // Проверяем соответствие
            var isCorrectType = allowedTypes.Any(rule => rule.PartType == actualPartType.Value);

            // Only an allowed type records its name in DefaultTypeName. A wrong type leaves that
            // field unchanged.
            if (!isCorrectType)
            {
                var allowedNames = string.Join(", ", allowedTypes.Select(r => DetailTypeRules.GetPartTypeName(r.PartType)));
                var actualName = DetailTypeRules.GetPartTypeName(actualPartType.Value);
                var ruleId = DetailTypeRules.GetRuleId(category);

                yield return Error(ruleId, "Тип детали",
                    $"Неверный тип детали для категории '{familyInfo.CategoryName}'",
                    $"Ожидается: {allowedNames}. Факт: {actualName}");
            }
            else
            {
                // Записываем тип детали в FamilyInfo для отображения
                familyInfo.DefaultTypeName = $"Part Type: {DetailTypeRules.GetPartTypeName(actualPartType.Value)}";
            }
        }

        /// <summary>
        /// Получает Part Type семейства.
        /// Part Type хранится в CurrentType семейства как встроенный параметр.
        /// </summary>
        private PartType? GetPartType(Document familyDoc, FamilyInfo familyInfo)
        {
            // Any exception while reading is swallowed and becomes null, which is reported as an
            // undetermined type.
            try
            {
                // Способ 1: Через FamilyOwner - внедрённый PART_TYPE
                var family = familyDoc.OwnerFamily;
                if (family != null)
                {
                    // The family-level value takes priority. The category fallback runs only when
                    // it is absent or has no value.
                    var partTypeParam = family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                    if (partTypeParam != null && partTypeParam.HasValue)
                    {
                        // The stored integer is cast as it is. A value with no PartType member
                        // simply fails the allowed-type comparison.
                        return (PartType)partTypeParam.AsInteger();
                    }
                }

                // Способ 2: Для фитингов ducts - определяем по категории (стандартные типоразмеры)
                if (familyInfo.Category.HasValue)
                {
                    return GetPartTypeFromCategory(familyDoc, familyInfo.Category.Value);
                }
            }
            catch
            {
                // Ошибка получения параметра
            }

            return null;
        }

        /// <summary>
        /// Определяет Part Type по категории для стандартных типоразмеров.
        /// Для фитингов Part Type берётся из параметра семейства.
        /// </summary>
        private PartType? GetPartTypeFromCategory(Document familyDoc, BuiltInCategory category)
        {
            try
            {
                switch (category)
                {
                    case BuiltInCategory.OST_DuctAccessory: // Арматура воздуховодов
                    case BuiltInCategory.OST_PipeAccessory: // Арматура трубопроводов
                        // In the fallback, accessories always get Undefined, so they pass only if
                        // their category's allowed list contains Undefined.
                        return PartType.Undefined;

                    case BuiltInCategory.OST_DuctTerminal:  // Воздухораспределители
                        // In the fallback, air terminals always get Normal.
                        return PartType.Normal;

                    case BuiltInCategory.OST_DuctFitting:   // Соединительные детали воздуховодов
                    case BuiltInCategory.OST_PipeFitting:   // Соединительные детали трубопроводов
                        // Для фитингов проверяем параметр семейства
                        var fm = familyDoc.FamilyManager;
                        if (fm != null)
                        {
                            foreach (FamilyParameter param in fm.Parameters)
                            {
                                // Names are matched exactly and case-sensitively, and only the
                                // current type is read. A parameter with no value there lets the
                                // loop go on to the next name.
                                if (param.Definition.Name == "Part Type" || param.Definition.Name == "Тип детали")
                                {
                                    if (fm.CurrentType != null)
                                    {
                                        var val = fm.CurrentType.AsInteger(param);
                                        if (val.HasValue)
                                            return (PartType)val.Value;
                                    }
                                }
                            }
                        }
                        // Fittings with no usable value fall through to null.
                        break;

                    default:
                        break;
                }
            }
            catch
            {
                // Ошибка
            }

            return null;
        }
    }
}
