/*
 * Checks two type parameters against reference lists in NamingDictionary: GP_Наименование against
 * AllowedNames (NP01) and GP_Завод изготовитель against AllowedManufacturers (NP02), with name
 * results yielded before manufacturer ones. Each check reads the current type's value through
 * GetStringValue and stays silent when the parameter is absent or the value is null or empty. A
 * value not found in its list yields an error whose hint gives up to three similar entries or,
 * failing those, the list's size, and whose message shows the value cut to 50 characters.
 */
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Data;
using FamiliesInfo.Core.Models;
using System.Collections.Generic;
using System.Linq;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор для проверки справочников: наименование и завод-изготовитель.
    /// </summary>
    public class NamingValidator : BaseValidator
    {
        public override string Name => "Справочник наименований";
        public override string Category => "Параметры";
        public override int Priority => 21;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            // Name validation
            foreach (var v in ValidateNaming(fm))
                yield return v;

            // Manufacturer validation
            foreach (var v in ValidateManufacturer(fm))
                yield return v;
        }

        private IEnumerable<RuleViolation> ValidateNaming(FamilyManager fm)
        {
            var param = GetParameter(fm, "GP_Наименование");
            if (param == null) yield break;

            string value = GetStringValue(fm, param);
            if (string.IsNullOrEmpty(value)) yield break;

            if (!NamingDictionary.AllowedNames.Contains(value))
            {
                // Get simple list of similar names
                var similarNames = NamingDictionary.FindSimilarNames(value, 3).Take(3).ToList();
                // With no similar names the hint falls back to the list's size, for example
                // 'Проверьте справочник (120 записей)' for 120 entries.
                string suggestions = similarNames.Count > 0
                    ? $"Возможно: {string.Join(", ", similarNames)}"
                    : $"Проверьте справочник ({NamingDictionary.AllowedNames.Count} записей)";

                yield return Error("NP01", "GP_Наименование",
                    $"\"{Truncate(value)}\" не найдено в справочнике",
                    suggestions);
            }
        }

        private IEnumerable<RuleViolation> ValidateManufacturer(FamilyManager fm)
        {
            var param = GetParameter(fm, "GP_Завод изготовитель");
            if (param == null) yield break;

            string value = GetStringValue(fm, param);
            if (string.IsNullOrEmpty(value)) yield break;

            if (!NamingDictionary.AllowedManufacturers.Contains(value))
            {
                // Get simple list of similar names
                var similarNames = NamingDictionary.FindSimilarManufacturers(value, 3).Take(3).ToList();
                string suggestions = similarNames.Count > 0
                    ? $"Возможно: {string.Join(", ", similarNames)}"
                    : $"Проверьте справочник ({NamingDictionary.AllowedManufacturers.Count} записей)";

                yield return Error("NP02", "GP_Завод изготовитель",
                    $"\"{Truncate(value)}\" не найдено в справочнике",
                    suggestions);
            }
        }

        /// <summary>
        /// Reads only the family manager's current type: instance parameters, unset values and
        /// non-string storage all give null, which the callers treat as nothing to check.
        /// </summary>
        private string GetStringValue(FamilyManager fm, FamilyParameter param)
        {
            // Only for type parameters (not instance)
            if (fm.CurrentType == null || param.IsInstance) return null;
            if (!fm.CurrentType.HasValue(param)) return null;

            // Any exception while reading is likewise turned into null, so the check stays silent.
            try
            {
                return param.StorageType == StorageType.String
                    ? fm.CurrentType.AsString(param)
                    : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// A 60-character value becomes its first 50 characters plus '...', and values of 50
        /// characters or fewer are returned unchanged.
        /// </summary>
        private static string Truncate(string value, int maxLength = 50)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length > maxLength ? value.Substring(0, maxLength) + "..." : value;
        }
    }
}
