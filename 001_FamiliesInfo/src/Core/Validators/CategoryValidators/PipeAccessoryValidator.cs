/*
 * Checks pipe accessory families in three stages, run in a fixed order as the caller enumerates.
 * First each connector's flow configuration is checked, then three extra parameters. Last come
 * type-specific parameters for families whose file name marks them as a collector or a revision.
 * Connector and parameter helpers come from PlumbingBaseValidator. Collector and revision
 * detection uses the lowercased file name without extension, and a family matching both keyword
 * lists receives both sets of checks.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для арматуры трубопроводов ВК.
    /// Проверяет семейства арматуры (задвижки, клапаны, заглушки, коллекторы и т.д.)
    /// </summary>
    public class PipeAccessoryValidator : PlumbingBaseValidator
    {
        public override string Name => "Арматура трубопроводов";
        public override int Priority => 60;

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_PipeAccessory
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка коннекторов
            foreach (var v in ValidateConnectors(familyDoc))
            {
                yield return v;
            }

            // Проверка дополнительных параметров для СМР
            foreach (var v in ValidateAdditionalParameters(familyDoc))
            {
                yield return v;
            }

            // Проверка спецификации для коллекторов и ревизий
            foreach (var v in ValidateCollectorRevision(familyDoc, familyInfo))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Проверка коннекторов арматуры
        /// </summary>
        private IEnumerable<RuleViolation> ValidateConnectors(Document familyDoc)
        {
            var connectors = GetConnectors(familyDoc);

            // Each connector is checked on its own, so several non-calculated connectors give
            // several C03 warnings.
            foreach (var connector in connectors)
            {
                // Проверка конфигурации потока
                var flowConfig = GetFlowConfiguration(connector);
                // A null or empty configuration (parameter absent or unreadable) raises no
                // warning. The substring tests are case-sensitive and accept either the English or
                // the Russian wording: 'Расчетный' passes, while any other text warns.
                if (!string.IsNullOrEmpty(flowConfig) && !flowConfig.Contains("Calculated") && !flowConfig.Contains("Расчетн"))
                {
                    yield return Warning("C03", "Конфигурация потока",
                        "Рекомендуется конфигурация потока 'Расчетный'",
                        $"Текущая конфигурация: {flowConfig}");
                }
            }
        }

        /// <summary>
        /// Проверка дополнительных параметров для СМР
        /// </summary>
        private IEnumerable<RuleViolation> ValidateAdditionalParameters(Document familyDoc)
        {
            // Параметры для СМР
            if (!HasParameter(familyDoc, PlumbingRules.QuantityNewParameter))
            {
                // The three checks are independent, so a family lacking all three parameters gets
                // three P03 warnings that differ only in the parameter name.
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.QuantityNewParameter}'");
            }

            if (!HasParameter(familyDoc, PlumbingRules.SortingNewParameter))
            {
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.SortingNewParameter}'");
            }

            if (!HasParameter(familyDoc, PlumbingRules.SystemParameter))
            {
                yield return Warning("P03", "Дополнительные параметры ВК",
                    $"Отсутствует параметр '{PlumbingRules.SystemParameter}'");
            }
        }

        /// <summary>
        /// Проверка коллекторов и ревизий
        /// </summary>
        private IEnumerable<RuleViolation> ValidateCollectorRevision(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            // Without a family manager neither the tag nor the current type can be read, so the
            // iterator ends with nothing yielded.
            if (fm == null) yield break;

            // A null file name becomes an empty string, which matches no non-empty keyword.
            var familyName = familyInfo.FileNameWithoutExtension?.ToLowerInvariant() ?? "";

            // Проверяем коллектор
            if (IsCollector(familyName))
            {
                // Параметр "Р1_Теги" должен содержать "AutomaticMEPTrace"
                var tagParam = GetParameter(fm, PlumbingRules.TagsParameter);
                // A missing parameter and a wrong value both report CR01 as an error, with
                // different messages.
                if (tagParam == null)
                {
                    yield return Error("CR01", "Р1_Теги для коллектора",
                        "Коллектор должен иметь параметр Р1_Теги",
                        "Добавьте параметр 'Р1_Теги' со значением 'AutomaticMEPTrace'");
                }
                else
                {
                    // The value is read from the current type only, so a tag set on other types is
                    // not seen here.
                    var tagValue = GetParameterStringValue(fm, tagParam);
                    // Contains is ordinal and case-sensitive, so 'automaticmeptrace' fails. A null
                    // value is shown as '(пусто)' in the detail.
                    if (string.IsNullOrEmpty(tagValue) || !tagValue.Contains(PlumbingRules.AutoMepTraceTag))
                    {
                        yield return Error("CR01", "Р1_Теги для коллектора",
                            "Р1_Теги должен содержать 'AutomaticMEPTrace'",
                            $"Текущее значение: '{tagValue ?? "(пусто)"}'");
                    }
                }
            }

            // Проверяем ревизию
            if (IsRevision(familyName))
            {
                // Параметр типа "Р1_Направление"
                if (!HasParameter(familyDoc, PlumbingRules.DirectionParameter))
                {
                    // Checked by name only; whether it is a type or an instance parameter is not
                    // tested.
                    yield return Error("CR02", "Р1_Направление для ревизии",
                        "Ревизия должна иметь параметр типа Р1_Направление",
                        "Добавьте параметр для указания направления ревизии");
                }

                // Зона обслуживания - рекомендуется
                if (!HasParameter(familyDoc, PlumbingRules.ServiceZoneParameter))
                {
                    yield return Warning("CR03", "Зона обслуживания",
                        "Рекомендуется добавить параметр Р1_Зона обслуживания",
                        "Параметр используется для визуализации зоны доступа");
                }
            }
        }

        private static bool IsCollector(string familyName)
        {
            // The name is already lowercased but the keywords are not, so a keyword must be
            // lowercase to match.
            return PlumbingRules.CollectorKeywords.Any(kw => familyName.Contains(kw));
        }

        private static bool IsRevision(string familyName)
        {
            return PlumbingRules.RevisionKeywords.Any(kw => familyName.Contains(kw));
        }

        /// <summary>
        /// Returns null when there is no current type or when reading the value throws; the caller
        /// reports either case as a missing tag.
        /// </summary>
        private string GetParameterStringValue(FamilyManager fm, FamilyParameter param)
        {
            try
            {
                if (fm.CurrentType != null)
                {
                    return fm.CurrentType.AsString(param);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
