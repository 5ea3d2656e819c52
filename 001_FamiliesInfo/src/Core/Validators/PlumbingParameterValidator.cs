/*
 * Checks plumbing families for parameters from the approved shared parameter file. Three instance
 * parameters are mandatory. The instance name parameter is mandatory except for pipe fittings, and
 * the equipment code is only recommended. Only the presence of a name is checked, not whether it
 * is an instance parameter or has a value. Without a family manager, the sequence is empty rather
 * than reporting an error.
 */
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор параметров для ВК (Водоснабжение и Канализация)
    /// </summary>
    public class PlumbingParameterValidator : BaseValidator
    {
        public override string Name => "Параметры ВК";
        public override string Category => "Параметры";
        public override int Priority => 26;
        /// <summary>
        /// Restricts this validator to the plumbing division, in addition to the category list
        /// below.
        /// </summary>
        public override MepDivision[] ApplicableDivisions => new[] { MepDivision.Plumbing };

        protected override HashSet<BuiltInCategory> ApplicableCategories => new()
        {
            BuiltInCategory.OST_PipeAccessory,
            BuiltInCategory.OST_PipeFitting,
            BuiltInCategory.OST_PlumbingFixtures,
            BuiltInCategory.OST_Sprinklers,
            BuiltInCategory.OST_MechanicalEquipment
        };

        // Параметры экземпляра для ВК (только параметры экземпляра из ФОП Р1)
        private static readonly string[] RequiredInstanceParams = { "Р1_Группирование", "GP_Этаж", "Р1_Секция" };

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            // Проверяем параметры экземпляра
            foreach (var paramName in RequiredInstanceParams)
            {
                // Each missing name gives its own error, so a family lacking all three gets VP01,
                // VP02 and VP03.
                if (GetParameter(fm, paramName) == null)
                {
                    yield return Error(GetRuleCode(paramName),
                        $"Отсутствует {paramName}",
                        $"Обязательный параметр '{paramName}' не найден",
                        "Добавьте параметр из ФОП Р1 как параметр экземпляра");
                }
            }

            // GP_Наименование экземпляра (для всех категорий кроме соединительных деталей трубопроводов)
            if (familyInfo.Category != BuiltInCategory.OST_PipeFitting && GetParameter(fm, "GP_Наименование экземпляра") == null)
            {
                // Pipe fittings are exempt; for any other listed category a missing parameter
                // yields VP04.
                yield return Error("VP04", "Отсутствует GP_Наименование экземпляра",
                    "Обязательный параметр 'GP_Наименование экземпляра' не найден",
                    "Добавьте параметр из ФОП Р1 как параметр экземпляра");
            }

            // GP_Код оборудования
            if (GetParameter(fm, "GP_Код оборудования") == null)
            {
                // Reported as a warning, unlike the checks above.
                yield return Warning("VP05", "Отсутствует GP_Код оборудования",
                    "Рекомендуемый параметр 'GP_Код оборудования' не найден",
                    "Добавьте параметр из ФОП Р1 для учёта кода оборудования");
            }
        }

        /// <summary>
        /// Maps the three instance parameter names to VP01–VP03. VP00 is returned for any other
        /// name, which RequiredInstanceParams never supplies.
        /// </summary>
        private static string GetRuleCode(string paramName) => paramName switch
        {
            "Р1_Группирование" => "VP01",
            "GP_Этаж" => "VP02",
            "Р1_Секция" => "VP03",
            _ => "VP00"
        };
    }
}
