/*
 * Finds every Family element in the family document except one named like the owner family,
 * appends a NestedFamilyInfo for each to familyInfo.NestedFamilies, and warns with G06 when any of
 * its symbols has a parameter whose name starts with GP_, also setting IncludeInSchedule. The rule
 * checks that follow read that shared list: the Р1_ prefix, the category code in field 2, the 'В'
 * tag, the parameter binding of placed instances, and the allowed characters in names. The binding
 * check considers only families marked IncludeInSchedule, so the recording loop has to finish
 * first. Validate is an iterator, so the list is filled only as the caller enumerates it, and each
 * new enumeration appends the entries again.
 */
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор для вложенных семейств
    /// </summary>
    public class NestedFamilyValidator : BaseValidator
    {
        public override string Name => "Вложенные семейства";
        public override string Category => "Общие";
        public override int Priority => 25;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // The owner family is excluded by name; if OwnerFamily is null the comparison is
            // against null and every family is kept.
            string ownerFamilyName = familyDoc.OwnerFamily?.Name;
            var nestedFamilies = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(Family))
                .Cast<Family>()
                .Where(f => f.Name != ownerFamilyName)
                .ToList();

            foreach (var nestedFamily in nestedFamilies)
            {
                var nestedInfo = new NestedFamilyInfo
                {
                    Name = nestedFamily.Name
                };

                // Check if nested family has FOP parameters
                bool hasFopParams = false;
                // Scanning stops at the first symbol carrying a GP_ parameter: the inner break
                // leaves the parameter loop and the check below leaves the symbol loop.
                foreach (ElementId symbolId in nestedFamily.GetFamilySymbolIds())
                {
                    if (familyDoc.GetElement(symbolId) is FamilySymbol symbol)
                    {
                        foreach (Parameter param in symbol.Parameters)
                        {
                            if (param.Definition.Name.StartsWith("GP_"))
                            {
                                hasFopParams = true;
                                nestedInfo.IncludeInSchedule = true;
                                break;
                            }
                        }
                    }
                    if (hasFopParams) break;
                }

                if (hasFopParams)
                {
                    yield return Warning("G06", "Вложенные семейства",
                        $"Вложенное семейство '{nestedFamily.Name}' имеет параметры ФОП и должно быть 'Общим' (Shared)",
                        "Проверьте в редакторе, что вложенное семейство помечено как 'Общее' (Shared) для участия в спецификациях");
                }

                // Every nested family is recorded, flagged or not, so the rule checks below see
                // all of them.
                familyInfo.NestedFamilies.Add(nestedInfo);
            }

            // Nested family naming convention check
            foreach (var v in ValidateNestedPrefix(familyInfo.NestedFamilies)) yield return v;
            foreach (var v in ValidateNestedCategoryCode(familyInfo.NestedFamilies)) yield return v;
            foreach (var v in ValidateNestedTag(familyInfo.NestedFamilies)) yield return v;
            // The binding check runs before the name-character check, so any P07 warnings come
            // before G14.
            foreach (var v in ValidateNestedParameterBinding(familyDoc, familyInfo)) yield return v;
            foreach (var v in ValidateNestedFamilyNames(familyInfo)) yield return v;
        }

        // NF – Префикс Р1_ обязателен для всех вложенных семейств
        private IEnumerable<RuleViolation> ValidateNestedPrefix(IEnumerable<NestedFamilyInfo> nestedFamilies)
        {
            foreach (var nested in nestedFamilies)
            {
                // Ordinal comparison: the prefix must match character for character, with no
                // culture rules applied.
                if (!nested.Name.StartsWith("Р1_", StringComparison.Ordinal))
                    yield return Warning("NF01", "Префикс вложенного семейства",
                        $"Вложенное семейство '{nested.Name}' должно начинаться с 'Р1_'",
                        "Переименуйте вложенное семейство согласно регламенту");
            }
        }

        // NF – Поле 2: код категории вложенного семейства
        private IEnumerable<RuleViolation> ValidateNestedCategoryCode(IEnumerable<NestedFamilyInfo> nestedFamilies)
        {
            foreach (var nested in nestedFamilies)
            {
                var parts = nested.Name.Split('_');
                // Names with fewer than two fields or another first field are skipped here, since
                // a missing prefix is already reported by NF01. Example: 'Р1_ЭЛО_В_Щит' splits
                // into four fields and the code checked is 'ЭЛО'.
                if (parts.Length < 2 || !parts[0].Equals("Р1", StringComparison.Ordinal)) continue;
                string cat = parts[1];
                if (!CategoryCodes.ValidCodes.Contains(cat))
                    yield return Warning("NF02", "Код категории вложенного",
                        $"Вложенное '{nested.Name}' имеет неизвестный код категории '{cat}'",
                        "Допустимые коды: АРВ, АРТ, ВЗР, ОБР, СДВ, СДТ, СНП, СПР, ОСВ, ЭЛО, ЭЛП");
            }
        }

        // NF – Поле 3: метка "В" вложенного в составе суффиксов
        private IEnumerable<RuleViolation> ValidateNestedTag(IEnumerable<NestedFamilyInfo> nestedFamilies)
        {
            foreach (var nested in nestedFamilies)
            {
                var parts = nested.Name.Split('_');
                if (parts.Length < 3 || !parts[0].Equals("Р1", StringComparison.Ordinal)) continue;
                // Tags start at index 2; 'В' may be in any of them
                bool hasNestedTag = false;
                // Fields from index 2 on are scanned, and a field matches when it is 'В' or has
                // 'В' as a hyphen-separated piece, as in 'А-В'. The scan ends at the first field
                // that is neither a known tag nor hyphenated, so for 'Р1_ЭЛО_Щит_В', if 'Щит' is
                // not in KnownTags, the later 'В' is never reached and NF03 is raised.
                for (int i = 2; i < parts.Length; i++)
                {
                    var p = parts[i];
                    if (p == "В" || p.Split('-').Any(t => t == "В"))
                    {
                        hasNestedTag = true; break;
                    }
                    // Stop checking once we pass known tags
                    if (!CategoryCodes.KnownTags.Contains(p) && !p.Contains("-")) break;
                }
                if (!hasNestedTag)
                    yield return Warning("NF03", "Метка вложенного семейства",
                        $"Вложенное '{nested.Name}' не имеет метку 'В'",
                        "Вложенные семейства должны иметь метку 'В' в поле 3: Р1_КАТ_В_Название");
            }
        }

        // G14 – Вложенные семейства внутри родителя должны иметь корректные имена
        private IEnumerable<RuleViolation> ValidateNestedFamilyNames(FamilyInfo familyInfo)
        {
            if (familyInfo.NestedFamilies.Count == 0) yield break;

            // In .NET, \w already matches Unicode letters, digits and underscore, so a name fails
            // only on other characters such as parentheses or dots, for example 'Р1_ЭЛО_В_Щит(1)'.
            var validNamePattern = new System.Text.RegularExpressions.Regex(@"^[\w\sА-Яа-яЁё\-_]+$");
            var invalidNames = new List<string>();

            foreach (var nested in familyInfo.NestedFamilies)
            {
                // Проверяем формат имени вложенного семейства
                if (!validNamePattern.IsMatch(nested.Name))
                {
                    invalidNames.Add(nested.Name);
                }
            }

            if (invalidNames.Count > 0)
            {
                // One warning per family document, naming at most the first five offending nested
                // families.
                yield return Warning("G14", "Наименования вложенных семейств",
                    $"Вложенные семейства содержат недопустимые символы в названиях",
                    $"Семейства: {string.Join(", ", invalidNames.Take(5))}");
            }
        }

        // P07 – Вложенные семейства должны иметь связь параметров visibility/ширина/высота/глубина
        private IEnumerable<RuleViolation> ValidateNestedParameterBinding(Document familyDoc, FamilyInfo familyInfo)
        {
            // Collects every FamilyInstance in the document, not only instances of the families
            // recorded above; the IncludeInSchedule lookup below filters them.
            var nestedInstances = new FilteredElementCollector(familyDoc)
                .OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>()
                .ToList();

            if (nestedInstances.Count == 0) yield break;

            var familyManager = familyDoc.FamilyManager;
            if (familyManager == null) yield break;

            var parametrized = new HashSet<string>();

            foreach (var nestedInstance in nestedInstances)
            {
                // The family name of the symbol is used to match NestedFamilies entries, and an
                // instance without a symbol or family falls back to its own Name.
                var instanceName = nestedInstance.Symbol?.Family?.Name ?? nestedInstance.Name;

                // Names already warned about are skipped, so each family gets P07 at most once;
                // families that passed are not recorded, so their further instances are checked
                // again.
                if (parametrized.Contains(instanceName))
                    continue;

                // Только вложенные семейства с параметрами ФОП требуют проверки связки
                var nestedInfoEntry = familyInfo.NestedFamilies
                    .FirstOrDefault(n => n.Name == instanceName);
                if (nestedInfoEntry == null || !nestedInfoEntry.IncludeInSchedule)
                    continue;

                // Check if there's a parameter link (type or instance parameter)
                // Parameters marked as "associated" to parent
                bool hasParameterLink = false;
                try
                {
                    foreach (Parameter param in nestedInstance.Parameters)
                    {
                        if (IsVisibilityOrDimensionParameter(param))
                        {
                            // A link is assumed when a matching parameter is read-only and has a
                            // value, and the first such parameter ends the scan.
                            if (param.IsReadOnly && param.HasValue)
                            {
                                hasParameterLink = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // If reading an instance's parameters throws, that instance is skipped with no
                    // warning.
                    continue;
                }

                if (!hasParameterLink)
                {
                    parametrized.Add(instanceName);
                    yield return Warning("P07", "Связь параметров",
                        $"Вложенное семейство '{instanceName}' не имеет связи параметров с родительским",
                        "Свяжите параметры visibility или размеров вложенного с параметрами родительского семейства");
                }
            }
        }

        /// <summary>
        /// Besides one fixed parameter id, matches names by substring with case-sensitive Contains:
        /// 'Ширина корпуса' and 'Overall Height' match, while 'width' does not.
        /// </summary>
        private bool IsVisibilityOrDimensionParameter(Parameter param)
        {
            if (param == null || param.Definition == null)
                return false;

            string paramName = param.Definition.Name;

            // Visibility parameter has ID = -1006205
            if (param.Id.IntegerValue == -1006205)
                return true;

            // Dimension parameters
            if (paramName.Contains("Visible") || paramName.Contains("Видим") ||
                paramName.Contains("Width") || paramName.Contains("Height") ||
                paramName.Contains("Depth") || paramName.Contains("Length") ||
                paramName.Contains("Ширина") || paramName.Contains("Высота") ||
                paramName.Contains("Глубина") || paramName.Contains("Длина"))
            {
                return true;
            }

            return false;
        }
    }
}
