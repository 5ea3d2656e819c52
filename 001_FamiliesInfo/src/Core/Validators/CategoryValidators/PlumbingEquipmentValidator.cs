/*
 * Checks mechanical-equipment families that have piping connectors. First it requires power and
 * voltage parameters. For families whose name matches the heating-device keywords, it also
 * requires a thermal-power parameter plus both a supply and a return hydronic connector. Validate
 * and its helpers are iterators, so the checks run only as the caller enumerates the result, and
 * violations arrive in check order. Families with no piping connector produce no violations at
 * all. A missing parameter is an error, and a parameter that exists but is empty is a warning.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;
namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для "Оборудование ВК".
    /// Проверяет параметры мощности, напряжения и коннекторы.
    /// </summary>
    public class PlumbingEquipmentValidator : PlumbingBaseValidator
    {
        public override string Name => "Оборудование ВК";
        public override int Priority => 62;
        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_MechanicalEquipment
        };
        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Получаем коннекторы
            var connectors = GetConnectors(familyDoc);
            // Connectors are read once and reused by the heating checks, so both see the same
            // list.
            bool hasPipeConnectors = HasPipeConnectors(connectors);
            // ВАЖНО: Если оборудование не имеет трубопроводных коннекторов,
            // это не оборудование ВК, а обычное механическое оборудование.
            // В этом случае пропускаем все проверки.
            if (!hasPipeConnectors)
            {
                yield break;
            }
            // Проверяем, является ли это отопительным прибором по имени семейства
            bool isHeatingDevice = FamilyNameContains(familyInfo, PlumbingRules.HeatingDeviceKeywords);
            // Проверки для общего оборудования ВК
            foreach (var v in ValidatePlumbingEquipment(familyDoc, familyInfo))
            {
                // The general S04 checks run for every piping family, heating device or not. The
                // heating checks come after, so their S05 violations follow the S04 ones.
                yield return v;
            }
            // Дополнительные проверки для отопительных приборов
            if (isHeatingDevice)
            {
                foreach (var v in ValidateHeatingDevice(familyDoc, familyInfo, connectors))
                {
                    yield return v;
                }
            }
        }
        private IEnumerable<RuleViolation> ValidatePlumbingEquipment(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка параметра мощности
            if (!HasParameter(familyDoc, PlumbingRules.PowerParameter))
            {
                // The else-if gives at most one S04 violation per parameter: an error when it is
                // missing, otherwise a warning when it has no value.
                yield return Error("S04", "Параметр мощности",
                    $"Оборудование ВК: отсутствует параметр '{PlumbingRules.PowerParameter}'");
            }
            else if (!ParameterHasValue(familyDoc, PlumbingRules.PowerParameter))
            {
                yield return Warning("S04", "Значение мощности",
                    $"Параметр '{PlumbingRules.PowerParameter}' должен быть заполнен");
            }
            // Проверка параметра напряжения
            if (!HasParameter(familyDoc, PlumbingRules.VoltageParameter))
            {
                yield return Error("S04", "Параметр напряжения",
                    $"Оборудование ВК: отсутствует параметр '{PlumbingRules.VoltageParameter}'");
            }
            else if (!ParameterHasValue(familyDoc, PlumbingRules.VoltageParameter))
            {
                yield return Warning("S04", "Значение напряжения",
                    $"Параметр '{PlumbingRules.VoltageParameter}' должен быть заполнен");
            }
        }
        private IEnumerable<RuleViolation> ValidateHeatingDevice(
            Document familyDoc, 
            FamilyInfo familyInfo, 
            IList<ConnectorElement> connectors)
        {
            // Отопительный прибор должен иметь параметр тепловой мощности
            if (!HasParameter(familyDoc, PlumbingRules.ThermalPowerParameter))
            {
                // This follows the same pattern as S04, missing is an error and empty is a
                // warning, but is reported under S05.
                yield return Error("S05", "Тепловая мощность",
                    $"Отопительный прибор: отсутствует параметр '{PlumbingRules.ThermalPowerParameter}'");
            }
            else if (!ParameterHasValue(familyDoc, PlumbingRules.ThermalPowerParameter))
            {
                yield return Warning("S05", "Значение тепловой мощности",
                    $"Параметр '{PlumbingRules.ThermalPowerParameter}' должен быть заполнен");
            }
            // Проверка коннекторов: должен быть один приточный и один обратный
            foreach (var v in ValidateHeatingConnectors(connectors))
            {
                yield return v;
            }
        }
        private IEnumerable<RuleViolation> ValidateHeatingConnectors(IList<ConnectorElement> connectors)
        {
            if (connectors.Count == 0)
            {
                yield return Error("S05", "Коннекторы отопления",
                    "Отопительный прибор должен иметь коннекторы приточной и обратной жидкости");
                yield break;
            }
            // Connectors with no pipe classification are ignored here. A family whose connectors
            // are all unclassified therefore reports both missing-connector errors.
            bool hasSupply = false;
            bool hasReturn = false;
            foreach (var c in connectors)
            {
                var classification = GetPipeSystemClassification(c);
                if (classification != null)
                {
                    // Supply is tested first, so a classification listed in both rule sets counts
                    // only as supply. Extra connectors are allowed: the loop only needs to see one
                    // of each.
                    if (PlumbingRules.HeatingSupplyClassifications.Contains(classification))
                    {
                        hasSupply = true;
                    }
                    else if (PlumbingRules.HeatingReturnClassifications.Contains(classification))
                    {
                        hasReturn = true;
                    }
                }
            }
            // Example: one supply and no return connector yields only the return error, while two
            // supply connectors and one return yield none.
            if (!hasSupply)
            {
                yield return Error("S05", "Коннектор подачи",
                    "Отопительный прибор: отсутствует коннектор приточной жидкости (Supply Hydronic)");
            }
            if (!hasReturn)
            {
                yield return Error("S05", "Коннектор обратки",
                    "Отопительный прибор: отсутствует коннектор обратной жидкости (Return Hydronic)");
            }
        }
        /// <summary>
        /// Проверяет, содержит ли семейство трубопроводные коннекторы.
        /// Трубопроводные коннекторы имеют PIPE_SYSTEM_CLASSIFICATION_PARAM,
        /// а не ELEC_CIRCUIT_RATING_PARAM.
        /// </summary>
        private bool HasPipeConnectors(IList<ConnectorElement> connectors)
        {
            // An empty list means no piping connectors, which makes Validate skip the family.
            if (connectors.Count == 0)
                return false;
            foreach (var c in connectors)
            {
                // Проверяем наличие классификации трубопровода
                var classification = GetPipeSystemClassification(c);
                // Returns on the first connector that passes any of the three tests, so one piping
                // connector is enough even among duct or electrical ones.
                if (classification != null)
                    return true;
                // Дополнительная проверка: если есть параметр диаметра трубы (у круглых воздуховодов он тоже есть)
                var diameterParam = c.get_Parameter(BuiltInParameter.RBS_CONNECTOR_DIAMETER_PARAM);
                // Domain.DomainPiping is required in addition to a diameter value, so a duct
                // connector with a diameter does not pass this test.
                if (diameterParam != null && diameterParam.HasValue && c.Domain == Domain.DomainPiping)
                    return true;
                // Проверка классификации систем трубопровода
                var sysClassParam = c.get_Parameter(BuiltInParameter.RBS_PIPE_SYSTEM_CLASSIFICATION_PARAM);
                // Here the parameter only has to exist; unlike the first test, its value is not
                // examined.
                if (sysClassParam != null)
                    return true;
            }
            return false;
        }
    }
}
