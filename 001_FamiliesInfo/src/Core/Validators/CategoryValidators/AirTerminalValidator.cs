/*
 * Checks air terminal families (the duct terminal category). It walks every connector that
 * GetConnectors returns and warns about the flow configuration and about flow rates that are not
 * linked to a parameter. It then checks once per family for a loss coefficient parameter. Results
 * are produced lazily, so nothing is read from the family document until the caller enumerates the
 * sequence. Connector checks repeat per connector: a family with three connectors whose flow is
 * not linked yields three C06 warnings, while C07 appears at most once.
 */
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор воздухораспределителей.
    /// Проверяет классификацию системы, конфигурацию потока, параметры расхода и коэффициент потерь.
    /// </summary>
    public class AirTerminalValidator : HVACBaseValidator
    {
        public override string Name => "Воздухораспределители";
        public override int Priority => 51;

        protected override System.Collections.Generic.HashSet<Autodesk.Revit.DB.BuiltInCategory> ApplicableCategories => new()
        {
            Autodesk.Revit.DB.BuiltInCategory.OST_DuctTerminal
        };

        public override System.Collections.Generic.IEnumerable<RuleViolation> Validate(
            Autodesk.Revit.DB.Document familyDoc,
            FamilyInfo familyInfo)
        {
            // Проверяем коннекторы
            foreach (var conn in GetConnectors(familyDoc))
            {
                // A null classification becomes an empty string before the set lookups below, so a
                // connector without a classification matches neither the supply rule nor the
                // exhaust rule.
                string sysClass = GetSystemClassification(conn);
                string flowConfig = GetFlowConfiguration(conn);

                // Проверка конфигурации потока для приточных
                if (HVACRules.SupplyAirClassifications.Contains(sysClass ?? "") && 
                    !string.IsNullOrEmpty(flowConfig) && 
                    flowConfig != "Preset" && flowConfig != "Заданный")
                {
                    // An empty configuration is not reported. Only a non-empty value other than
                    // "Preset" or "Заданный" raises C04 for a supply connector.
                    yield return Warning("C04", "Конфигурация потока", 
                        $"Приточный воздухораспределитель: конфигурация должна быть 'Заданный'",
                        $"Текущая конфигурация: {flowConfig}");
                }

                // Проверка конфигурации потока для вытяжных
                if (HVACRules.ExhaustAirClassifications.Contains(sysClass ?? "") &&
                    !string.IsNullOrEmpty(flowConfig) && 
                    flowConfig != "Preset" && flowConfig != "Заданный")
                {
                    // Applies the same test as C04 to exhaust classifications and reports it under
                    // its own code.
                    yield return Warning("C05", "Конфигурация потока", 
                        $"Вытяжной воздухораспределитель: конфигурация должна быть 'Заданный'",
                        $"Текущая конфигурация: {flowConfig}");
                }

                // Проверка связи расхода с параметром
                if (!IsFlowRateLinkedToParameter(conn, familyDoc))
                {
                    // Runs for every connector, whatever its classification.
                    yield return Warning("C06", "Связь расхода", 
                        "Расход коннектора должен быть привязан к параметру семейства (экземпляр)");
                }
            }

            // Проверка параметра потерь
            bool hasLossParam = HasParameter(familyDoc, "Коэффициент потерь") || 
                                HasParameter(familyDoc, "Loss Coefficient");

            // Either the Russian or the English parameter name satisfies this check.
            if (!hasLossParam)
            {
                yield return Warning("C07", "Коэффициент потерь", 
                    "Рекомендуется добавить параметр коэффициента потерь (КМС)");
            }
        }
    }
}
