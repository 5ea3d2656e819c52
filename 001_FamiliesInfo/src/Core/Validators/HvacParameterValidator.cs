/*
 * Reports missing shared parameters in HVAC families. Each name is looked up through the base
 * GetParameter helper and mapped to its own rule code. Validate yields errors for missing names
 * from the type list and the instance list, then, for mechanical equipment only, warnings for the
 * two electrical names. Presence is tested by name only: whether a found parameter is a type or an
 * instance parameter is not examined, even though the names are split into separate lists.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>Проверка наличия параметров ФОП Р1 для оборудования ОВ</summary>
    public class HvacParameterValidator : BaseValidator
    {
        public override string Name => "Параметры ОВ";
        public override string Category => "Параметры";
        public override int Priority => 22;
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.HVAC };

        // Параметр применим только к оборудованию ОВ
        protected override HashSet<BuiltInCategory> ApplicableCategories => new HashSet<BuiltInCategory>
        {
            BuiltInCategory.OST_DuctAccessory,
            BuiltInCategory.OST_DuctFitting,
            BuiltInCategory.OST_DuctTerminal,
            BuiltInCategory.OST_MechanicalEquipment,
            BuiltInCategory.OST_PipeAccessory,
            BuiltInCategory.OST_PipeFitting
        };

        // Параметры для типоразмера (GP_)
        private static readonly string[] RequiredTypeParams = new[]
        {
            "GP_Код оборудования", "GP_Масса"
        };

        // Параметры для экземпляра (Р1_)
        private static readonly string[] RequiredInstanceParams = new[]
        {
            "GP_Количество_Новый", "Р1_Сортировка_Новый", "Р1_Группирование", "GP_Этаж", "Р1_Секция"
        };

        // Рекомендуемые параметры для оборудования
        private static readonly string[] EquipmentParams = new[]
        {
            "Р1_Мощность", "Р1_Напряжение"
        };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            // Without a family manager no violations are produced at all.
            if (fm == null) yield break;

            // Проверка параметров типоразмера
            foreach (var param in RequiredTypeParams)
            {
                if (GetParameter(fm, param) == null)
                {
                    // The rule code comes from GetRuleCode, e.g. a missing "GP_Масса" gives error
                    // HP02.
                    yield return Error(GetRuleCode(param),
                        $"Отсутствует {param}",
                        $"Обязательный параметр '{param}' не найден",
                        "Добавьте параметр из ФОП Р1");
                }
            }

            // Проверка параметров экземпляра
            foreach (var param in RequiredInstanceParams)
            {
                if (GetParameter(fm, param) == null)
                {
                    yield return Error(GetRuleCode(param),
                        $"Отсутствует {param}",
                        $"Обязательный параметр '{param}' не найден",
                        "Добавьте параметр из ФОП Р1 как параметр экземпляра");
                }
            }

            // Рекомендуемые параметры для оборудования
            if (familyInfo.Category == BuiltInCategory.OST_MechanicalEquipment)
            {
                // Category is nullable, and comparing a null Category with OST_MechanicalEquipment
                // gives false, so families of unknown category get no electrical warnings.
                foreach (var param in EquipmentParams)
                {
                    if (GetParameter(fm, param) == null)
                    {
                        yield return Warning(GetRuleCode(param),
                            $"Отсутствует {param}",
                            $"Рекомендуемый параметр '{param}' не найден",
                            "Добавьте параметр для учёта электрических характеристик");
                    }
                }
            }
        }

        /// <summary>
        /// A fixed map from parameter name to rule code. Any name without a case, including one
        /// added to the lists later, falls back to HP00.
        /// </summary>
        private static string GetRuleCode(string paramName)
        {
            switch (paramName)
            {
                case "GP_Код оборудования": return "HP01";
                case "GP_Масса": return "HP02";
                case "GP_Количество_Новый": return "HP03";
                case "Р1_Сортировка_Новый": return "HP04";
                case "Р1_Группирование": return "HP05";
                case "GP_Этаж": return "HP06";
                case "Р1_Секция": return "HP07";
                case "Р1_Мощность": return "HP08";
                case "Р1_Напряжение": return "HP09";
                default: return "HP00";
            }
        }
    }
}
