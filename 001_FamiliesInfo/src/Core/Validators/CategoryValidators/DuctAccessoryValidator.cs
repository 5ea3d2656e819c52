/*
 * Checks duct accessory families. Each connector whose system classification is set but lies
 * outside the allowed fitting set gets a C01 warning. When the family name matches a fire damper
 * keyword, the fire damper parameter checks run as well. ValidateFireDamper is a nested lazy
 * sequence whose results are passed straight through, so both parts run only when the caller
 * enumerates.
 */
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор арматуры воздуховодов.
    /// Проверяет классификацию системы, параметры противопожарных клапанов.
    /// </summary>
    public class DuctAccessoryValidator : HVACBaseValidator
    {
        public override string Name => "Арматура воздуховодов";
        public override int Priority => 50;

        protected override System.Collections.Generic.HashSet<Autodesk.Revit.DB.BuiltInCategory> ApplicableCategories => new()
        {
            Autodesk.Revit.DB.BuiltInCategory.OST_DuctAccessory
        };

        public override System.Collections.Generic.IEnumerable<RuleViolation> Validate(
            Autodesk.Revit.DB.Document familyDoc,
            FamilyInfo familyInfo)
        {
            // Проверяем классификацию коннекторов
            foreach (var conn in GetConnectors(familyDoc))
            {
                string sysClass = GetSystemClassification(conn);
                // Connectors with no classification are skipped, so only a value that is set but
                // unexpected is reported.
                if (!string.IsNullOrEmpty(sysClass) && 
                    !HVACRules.FittingClassifications.Contains(sysClass))
                {
                    yield return Warning("C01", "Классификация системы", 
                        "Арматура воздуховодов: рекомендуется классификация 'Фитинг' или 'Глобальный'",
                        $"Текущая классификация: {sysClass}");
                }
            }

            // Проверка противопожарных клапанов
            if (FamilyNameContains(familyInfo, HVACRules.FireDamperKeywords))
            {
                // Re-yields each violation so that the caller sees one flat sequence.
                foreach (var v in ValidateFireDamper(familyDoc, familyInfo))
                    yield return v;
            }
        }

        /// <summary>
        /// Produces at most one violation. A missing parameter gives an error; a parameter that
        /// exists but has no value gives a warning. Both use code S01, so only the severity tells
        /// the two cases apart.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RuleViolation> ValidateFireDamper(
            Autodesk.Revit.DB.Document familyDoc, 
            FamilyInfo familyInfo)
        {
            if (!HasParameter(familyDoc, HVACRules.FireDamperParameter))
            {
                yield return Error("S01", "Параметр противопожарного клапана",
                    $"Противопожарный клапан: отсутствует параметр '{HVACRules.FireDamperParameter}'");
            }
            else if (!ParameterHasValue(familyDoc, HVACRules.FireDamperParameter))
            {
                yield return Warning("S01", "Значение параметра",
                    $"Параметр '{HVACRules.FireDamperParameter}' должен быть заполнен формулой (1=1)");
            }
        }
    }
}
