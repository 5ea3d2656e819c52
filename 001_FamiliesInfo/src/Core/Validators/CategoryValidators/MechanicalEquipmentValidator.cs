/*
 * Checks mechanical equipment families and picks the extra checks from the file name. Names
 * matching HVACRules.VentilationUnitKeywords get sort-parameter and type-name checks, and names
 * matching HVACRules.ExhaustFanKeywords get air-flow parameter and connector-link checks. Every
 * family gets the power parameter check. The two name tests are independent, so a name matching
 * both keyword sets runs both groups. Name matching and parameter lookup come from
 * HVACBaseValidator, which lowercases the file name and keywords and compares parameter names
 * case-insensitively.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators.CategoryValidators
{
    /// <summary>
    /// Валидатор для механического оборудования ОВ.
    /// Проверяет семейства вентустановок, вентиляторов, фанкойлов и т.д.
    /// </summary>
    public class MechanicalEquipmentValidator : HVACBaseValidator
    {
        public override string Name => "Оборудование ОВ";
        public override int Priority => 52;

        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_MechanicalEquipment
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Both flags are computed from familyInfo.FileName before any check runs; finding any
            // single keyword as a substring is enough.
            var isVentilationUnit = FamilyNameContains(familyInfo, HVACRules.VentilationUnitKeywords);
            var isExhaustFan = FamilyNameContains(familyInfo, HVACRules.ExhaustFanKeywords);

            if (isVentilationUnit)
            {
                foreach (var v in ValidateVentilationUnit(familyDoc, familyInfo))
                {
                    yield return v;
                }
            }

            if (isExhaustFan)
            {
                foreach (var v in ValidateExhaustFan(familyDoc, familyInfo))
                {
                    yield return v;
                }
            }

            // Общие проверки для всех механических оборудований
            foreach (var v in ValidateGeneralEquipment(familyDoc, familyInfo))
            {
                yield return v;
            }
        }

        /// <summary>
        /// Проверки для вентиляционных установок
        /// </summary>
        private IEnumerable<RuleViolation> ValidateVentilationUnit(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка параметра сортировки: X.YZZZ
            if (!HasParameter(familyDoc, HVACRules.VentilationSortParameter))
            {
                yield return Warning("S02", "Параметр сортировки",
                    $"Вентустановка: рекомендуется параметр '{HVACRules.VentilationSortParameter}'");
            }
            else if (!ParameterHasValue(familyDoc, HVACRules.VentilationSortParameter))
            {
                // Reached when the parameter exists but ParameterHasValue is false. A parameter
                // without a formula counts as empty if it is an instance parameter, if there is no
                // current type, or if the current type holds no value for it.
                yield return Warning("S02", "Значение сортировки",
                    $"Параметр '{HVACRules.VentilationSortParameter}' должен быть заполнен (X.YZZZ)");
            }

            // Проверка типоразмеров по типу установки (П1, В2, и т.д.)
            var fm = GetFamilyManager(familyDoc);
            if (fm != null && fm.Types.Size > 0)
            {
                foreach (FamilyType type in fm.Types)
                {
                    if (!IsValidVentilationTypeName(type.Name))
                    {
                        yield return Warning("S02", "Наименование типоразмера",
                            $"Типоразмеры вентустановки должны быть по типу установки (П1, В2)",
                            $"Типоразмер: {type.Name}");
                        // Stops at the first badly named type, so at most one naming warning is
                        // produced, and it quotes that type's name.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Проверки для вытяжных вентиляторов
        /// </summary>
        private IEnumerable<RuleViolation> ValidateExhaustFan(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка расхода: Qв.нв, Qв.пв
            if (!HasParameter(familyDoc, HVACRules.AirFlowParameter))
            {
                yield return Error("S03", "Параметр расхода",
                    $"Вентилятор: отсутствует параметр '{HVACRules.AirFlowParameter}'");
            }

            // Проверка связи расхода с коннектором
            var connectors = GetConnectors(familyDoc);
            // The link check runs only when the parameter exists, so a missing parameter yields
            // just the S03 error above.
            if (connectors.Count > 0 && HasParameter(familyDoc, HVACRules.AirFlowParameter))
            {
                bool flowRateLinked = false;
                foreach (var c in connectors)
                {
                    // One connector whose flow is associated with some family parameter is enough;
                    // the associated parameter's name is not compared. A connector that throws
                    // while being read also counts as linked.
                    if (IsFlowRateLinkedToParameter(c, familyDoc))
                    {
                        flowRateLinked = true;
                        break;
                    }
                }

                if (!flowRateLinked)
                {
                    yield return Warning("S03", "Связь расхода",
                        $"Параметр '{HVACRules.AirFlowParameter}' должен быть связан с коннектором");
                }
            }
        }

        /// <summary>
        /// Общие проверки для механического оборудования
        /// </summary>
        private IEnumerable<RuleViolation> ValidateGeneralEquipment(Document familyDoc, FamilyInfo familyInfo)
        {
            // Параметр мощности (GP_Мощность или Р1_Мощность)
            if (!HasParameter(familyDoc, "GP_Мощность") && !HasParameter(familyDoc, "Р1_Мощность"))
            {
                // Warns only when both names are absent; either one alone satisfies P02.
                yield return Warning("P02", "Параметр мощности",
                    "Оборудование: рекомендуется параметр 'GP_Мощность' или 'Р1_Мощность'");
            }
        }

        /// <summary>
        /// Accepts names that start with one or more of the capital letters П or В followed by a
        /// digit, such as 'П1' or 'ПВ12 кровля'; 'В' alone, '1П' and lowercase 'п1' fail the
        /// pattern. The exact default type name and any name beginning with '№' are also accepted,
        /// and null or blank names never are.
        /// </summary>
        private bool IsValidVentilationTypeName(string typeName)
        {
            // Проверка на типоразмер по типу установки: П1, В2, +, № и т.д.
            if (string.IsNullOrWhiteSpace(typeName))
                return false;

            // Проверяем паттерн типа установки (П1, В2)
            if (Regex.IsMatch(typeName, @"^[ПВ]+\d+"))
                return true;

            // По умолчанию или комментарий с номером
            if (typeName == "По умолчанию")
                return true;

            if (typeName.StartsWith("№"))
                return true;

            return false;
        }
    }
}
