/*
 * Checks that an electrical family defines five parameters by name, reporting errors for four and
 * a warning for the fifth; parameter values are never read. It only reads the family manager and
 * reports whatever names GetParameter does not find. The three names in RequiredInstanceParams
 * take their rule codes from GetRuleCode, while the instance name and equipment code checks use
 * the fixed codes EP04 and EP05.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор параметров ЭОМ оборудования (EP01-EP05).
    /// Применяется только к устройствам ЭОМ (Division = Electrical).
    /// Проверяет наличие параметров группирования, этажа, секции.
    /// </summary>
    public class ElectricalParameterValidator : BaseValidator
    {
        public override string Name => "Параметры ЭОМ";
        public override string Category => "Параметры";
        public override int Priority => 27;
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.Electrical };

        /// <summary>
        /// The order of this array sets the order in which EP01–EP03 errors are reported.
        /// </summary>
        private static readonly string[] RequiredInstanceParams = { "Р1_Группирование", "GP_Этаж", "Р1_Секция" };

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_ElectricalEquipment,
            BuiltInCategory.OST_ElectricalFixtures,
            BuiltInCategory.OST_LightingFixtures,
            BuiltInCategory.OST_LightingDevices,
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            // When no family manager is available, nothing is reported, not even the missing
            // parameters.
            if (fm == null) yield break;

            foreach (var paramName in RequiredInstanceParams)
            {
                var param = GetParameter(fm, paramName);
                // Each missing name gives its own error, so one family can get up to three errors
                // from this loop.
                if (param == null)
                {
                    yield return Error(
                        GetRuleCode(paramName),
                        $"Отсутствует {paramName}",
                        $"Обязательный параметр '{paramName}' не найден",
                        "Добавьте параметр из ФОП Р1 как параметр экземпляра");
                }
            }

            // GP_Наименование экземпляра — обязательный параметр
            var instName = GetParameter(fm, "GP_Наименование экземпляра");
            if (instName == null)
            {
                yield return Error(
                    "EP04",
                    "Отсутствует GP_Наименование экземпляра",
                    "Обязательный параметр 'GP_Наименование экземпляра' не найден",
                    "Добавьте параметр из ФОП Р1 как параметр экземпляра");
            }

            // GP_Код оборудования — сильно рекомендуемый
            var codeParam = GetParameter(fm, "GP_Код оборудования");
            if (codeParam == null)
            {
                // This is a warning, not an error, so a family that has every other parameter but
                // lacks this one gets only EP05.
                yield return Warning(
                    "EP05",
                    "Отсутствует GP_Код оборудования",
                    "Рекомендуемый параметр 'GP_Код оборудования' не найден",
                    "Добавьте параметр из ФОП Р1 для учёта кода оборудования");
            }
        }

        /// <summary>
        /// A name added to RequiredInstanceParams without a case here is reported under the code
        /// EP00.
        /// </summary>
        private static string GetRuleCode(string paramName)
        {
            switch (paramName)
            {
                case "Р1_Группирование": return "EP01";
                case "GP_Этаж": return "EP02";
                case "Р1_Секция": return "EP03";
                default: return "EP00";
            }
        }
    }
}
