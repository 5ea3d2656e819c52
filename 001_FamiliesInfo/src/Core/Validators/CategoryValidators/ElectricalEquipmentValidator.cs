/*
 * Checks electrical equipment and fixture families: each parameter in
 * RequiredParameters.ElectricalParameters must exist, and those marked MustHaveValue must also be
 * filled, after which the family must contain at least one connector. Validate is an iterator, so
 * the family document is read only as the caller enumerates it. Violations come out in that order,
 * parameter findings first and the connector finding last.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для электрооборудования ЭС.
    /// Проверяет семейства электрооборудования (электрощиты, трансформаторные подстанции и т.д.)
    /// </summary>
    public class ElectricalEquipmentValidator : ElectricalBaseValidator
    {
        public override string Name => "Электрооборудование";
        public override int Priority => 70;
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.Electrical };

        /// <summary>
        /// Builds a new set on every read; only these two categories are listed.
        /// </summary>
        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_ElectricalEquipment,
            BuiltInCategory.OST_ElectricalFixtures
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка обязательных параметров ЭЛ
            foreach (var param in RequiredParameters.ElectricalParameters)
            {
                if (!HasParameter(familyDoc, param.Name))
                {
                    yield return Error("P04", "Обязательный параметр",
                        $"Отсутствует параметр '{param.Name}' (требования ЭЛ)");
                }
                else if (param.MustHaveValue && !ParameterHasValue(familyDoc, param.Name))
                {
                    // Because of the else-if, a missing parameter yields only the P04 error, never
                    // also this value warning. Both findings share code P04 but differ in
                    // severity.
                    yield return Warning("P04", "Значение параметра",
                        $"Параметр '{param.Name}' должен быть заполнен");
                }
            }

            // Проверка коннектора электрооборудования
            foreach (var v in ValidateElectricalConnectors(familyDoc))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Проверка наличия электрического коннектора
        /// </summary>
        private IEnumerable<RuleViolation> ValidateElectricalConnectors(Document familyDoc)
        {
            var connectors = GetConnectors(familyDoc);

            // Only the count is checked: one connector of any kind satisfies EC01, and a family
            // with none yields exactly one error.
            if (connectors.Count == 0)
            {
                yield return Error("EC01", "Электрический коннектор",
                    "Семейство электрооборудования должно иметь коннектор",
                    "Добавьте электрический коннектор для подключения к системе");
            }
        }
    }
}
