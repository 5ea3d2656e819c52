/*
 * Checks sprinkler families in three independent steps. Every connector that has a classification
 * must use a wet fire-protection classification, a spray-pattern nested family is recommended, and
 * a spray-pattern subcategory is recommended. Only the classification step produces errors and the
 * other two produce warnings, so one family can get several errors and both warnings.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для "Спринклеры".
    /// Проверяет классификацию системы и наличие эпюры.
    /// </summary>
    public class SprinklerValidator : PlumbingBaseValidator
    {
        public override string Name => "Спринклеры";
        public override int Priority => 64;

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_Sprinklers
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка классификации системы
            var connectors = GetConnectors(familyDoc);
            foreach (var connector in connectors)
            {
                var classification = GetPipeSystemClassification(connector);
                // Connectors without a classification are skipped. Each connector with a
                // classification outside the wet set yields its own S06 error with the current
                // value in the details, so two such connectors give two errors.
                if (!string.IsNullOrEmpty(classification))
                {
                    if (!PlumbingRules.FireProtectionWetClassifications.Contains(classification))
                    {
                        yield return Error("S06", "Классификация спринклера",
                            "Классификация системы должна быть 'Водяная система пожаротушения'",
                            $"Текущая классификация: {classification}");
                    }
                }
            }

            // Проверка наличия вложенного семейства эпюры распыления
            if (!HasNestedFamily(familyDoc, "Эпюра распыления"))
            {
                yield return Warning("S06", "Эпюра распыления",
                    "Рекомендуется добавить вложенное семейство эпюры распыления");
            }

            // Проверка наличия подкатегории "Эпюра распыления"
            foreach (var v in ValidateSprayPatternSubcategory(familyDoc))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Проверяет наличие подкатегории "Эпюра распыления" для управления видимостью.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateSprayPatternSubcategory(Document familyDoc)
        {
            // A document with no owner family or family category skips this check without a
            // warning.
            var familyCategory = familyDoc.OwnerFamily?.FamilyCategory;
            if (familyCategory == null)
                yield break;

            // Проверяем подкатегории семейства
            var subcategories = familyCategory.SubCategories;
            bool hasSprayPatternSubcategory = false;

            foreach (Category subcat in subcategories)
            {
                // string.Contains here is ordinal and case-sensitive: 'Spray pattern' matches, but
                // 'spray pattern' does not. The first match ends the search.
                if (subcat.Name.Contains("Эпюра") || 
                    subcat.Name.Contains("Spray") || 
                    subcat.Name.Contains("распылен"))
                {
                    hasSprayPatternSubcategory = true;
                    break;
                }
            }

            if (!hasSprayPatternSubcategory)
            {
                // This warning is issued when no subcategory name contains any of the three
                // fragments, including when the category has no subcategories at all.
                yield return Warning("SP01", "Подкатегория эпюры",
                    "Рекомендуется создать подкатегорию 'Эпюра распыления'",
                    "Подкатегория позволяет управлять видимостью эпюры отдельно от спринклера");
            }
        }
    }
}
