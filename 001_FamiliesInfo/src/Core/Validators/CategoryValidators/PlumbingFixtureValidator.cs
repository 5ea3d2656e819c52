/*
 * Produces only warnings, never errors, for plumbing-fixture families. It gives one P03 warning
 * for each of three missing instance parameters and one C03 warning for each connector without a
 * flow configuration. The parameter checks look only at whether a parameter exists, not whether it
 * is filled.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;
namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для "Сантехнические приборы".
    /// Проверяет экземплярные параметры.
    /// </summary>
    public class PlumbingFixtureValidator : PlumbingBaseValidator
    {
        public override string Name => "Сантехнические приборы";
        public override int Priority => 63;
        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_PlumbingFixtures
        };
        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Рекомендация: экземплярные параметры (не обязательны)
            if (!HasParameter(familyDoc, PlumbingRules.QuantityNewParameter))
            {
                // The three parameter checks are independent, so a family missing all of them gets
                // three P03 warnings.
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.QuantityNewParameter}' (экземпляр)");
            }
            if (!HasParameter(familyDoc, PlumbingRules.SortingNewParameter))
            {
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.SortingNewParameter}' (экземпляр)");
            }
            if (!HasParameter(familyDoc, PlumbingRules.SystemParameter))
            {
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.SystemParameter}' (экземпляр)");
            }
            // Проверка конфигурации потока для коннекторов
            var connectors = GetConnectors(familyDoc);
            if (connectors.Count > 0)
            {
                foreach (var connector in connectors)
                {
                    // Warnings are per connector: a fixture with three connectors, two of which
                    // lack a flow configuration, gets two C03 warnings. A fixture with no
                    // connectors gets none.
                    var flowConfig = GetFlowConfiguration(connector);
                    // Both null and an empty string count as having no configuration.
                    if (string.IsNullOrEmpty(flowConfig))
                    {
                        yield return Warning("C03", "Конфигурация потока",
                            "Коннектор не имеет конфигурации потока",
                            "Рекомендуется установить конфигурацию потока");
                    }
                }
            }
        }
    }
}
