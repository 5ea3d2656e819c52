/*
 * Checks low-current device families (communication, data, fire alarm and security devices). Every
 * connector must be a cable tray or conduit connector, a family with connectors should carry a
 * diameter parameter, and each parameter in RequiredParameters.LowCurrentParameters must exist.
 * FireAlarmValidator derives from this class, runs these checks through base.Validate and then
 * adds its own, so a change here also reaches fire alarm families. Results are produced lazily as
 * the caller enumerates.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для устройств слаботочных систем СС.
    /// Проверяет семейства устройств слаботочных систем
    /// </summary>
    public class LowCurrentValidator : ElectricalBaseValidator
    {
        public override string Name => "Устройства СС";
        public override int Priority => 71;
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.LowCurrent };

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_CommunicationDevices,
            BuiltInCategory.OST_DataDevices,
            BuiltInCategory.OST_FireAlarmDevices,
            BuiltInCategory.OST_SecurityDevices
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка коннектора — только короб (Cable Tray или Conduit)
            var connectors = GetConnectors(familyDoc);
            // Each offending connector yields its own S07 error, so a family with two unsuitable
            // connectors gets two errors that differ only in the domain detail.
            foreach (var connector in connectors)
            {
                if (!IsConnectorCableTrayOrConduit(connector))
                {
                    var domain = GetConnectorDomain(connector);
                    yield return Error("S07", "Тип коннектора СС",
                        "Семейства СС должны иметь только коннекторы коробов (Cable Tray/Conduit)",
                        domain.HasValue ? $"Текущий тип: {domain.Value}" : "Не удалось определить тип коннектора");
                }
            }

            // Проверка параметра диаметра для связи с коннектором
            if (connectors.Count > 0 && !HasParameter(familyDoc, "Р1_Диаметр короба"))
            {
                // Works together with LC03 below. If connectors exist and only 'Р1_Диаметр' is
                // present, just this warning appears. If none of the three diameter names is
                // present, both warnings appear.
                yield return Warning("S07", "Параметр диаметра короба",
                    "Рекомендуется параметр 'Р1_Диаметр короба' для связи с коннектором");
            }

            // Проверка связи диаметра коннектора с параметром
            foreach (var v in ValidateConnectorDiameterLink(familyDoc, connectors.Count))
            {
                yield return v;
            }

            // Проверка обязательных параметров СС
            foreach (var param in RequiredParameters.LowCurrentParameters)
            {
                // Only presence is checked here; unlike the electrical equipment rules, parameter
                // values are not tested.
                if (!HasParameter(familyDoc, param.Name))
                {
                    yield return Error("P05", "Параметр СС",
                        $"Отсутствует обязательный параметр '{param.Name}' для семейств слаботочных систем");
                }
            }
        }

        /// <summary>
        /// Проверка что диаметр коннектора связан с параметром
        /// </summary>
        private IEnumerable<RuleViolation> ValidateConnectorDiameterLink(Document familyDoc, int connectorCount)
        {
            // A family without connectors gets no LC03 warning; yield break ends the iterator with
            // nothing yielded.
            if (connectorCount == 0) yield break;

            // Проверяем параметры диаметра
            bool hasDiameterParam = HasParameter(familyDoc, "Р1_Диаметр") ||
                                    HasParameter(familyDoc, "Р1_Диаметр короба") ||
                                    HasParameter(familyDoc, "GP_Диаметр");

            if (!hasDiameterParam)
            {
                yield return Warning("LC03", "Связь диаметра коннектора",
                    "Рекомендуется параметр диаметра для связи с коннектором",
                    "Добавьте параметр 'Р1_Диаметр' или 'Р1_Диаметр короба' и свяжите с размером коннектора");
            }
        }
    }
}
