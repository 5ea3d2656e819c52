/*
 * Runs checks that apply to every family, whatever its category, against the opened family
 * document and the gathered FamilyInfo, and returns RuleViolation records built with the base
 * Error and Warning helpers. Validate calls six private checks in a fixed order and concatenates
 * their results. Each check is a lazy iterator whose body runs only when AddRange enumerates it.
 * Several checks write back into FamilyInfo (RevitVersion, IsFaceBased, TypeCount,
 * DefaultTypeName), so those fields are set only once Validate has run. The type-name and
 * type-parameter checks both read types through GetFamilyManager and yield nothing when it returns
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Rules;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>Общие проверки, не зависящие от категории семейства</summary>
    public class GeneralValidator : BaseValidator
    {
        /// <summary>
        /// Compared with FileSizeMB using strict greater-than, so a file of exactly 5.00 MB passes
        /// and 5.01 MB raises G02.
        /// </summary>
        private const double MaxFileSizeMB = 5.0;

        public override string Name => "Общие требования";
        public override string Category => "Общие";
        public override int Priority => 10;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            var violations = new List<RuleViolation>();

            // AddRange enumerates each lazy helper at once, so every write into familyInfo happens
            // before the list is returned.
            violations.AddRange(ValidateFileSize(familyInfo));
            violations.AddRange(ValidateRevitVersion(familyInfo));
            violations.AddRange(ValidateNoImports(familyDoc));
            violations.AddRange(ValidateFaceBased(familyDoc, familyInfo));
            violations.AddRange(ValidateTypeNames(familyDoc, familyInfo));
            violations.AddRange(ValidateAllTypesHaveParameters(familyDoc));

            return violations;
        }

        private IEnumerable<RuleViolation> ValidateFileSize(FamilyInfo familyInfo)
        {
            if (familyInfo.FileSizeMB > MaxFileSizeMB)
            {
                yield return Error("G02", "Размер файла",
                    $"Размер семейства превышает {MaxFileSizeMB} МБ",
                    $"Текущий размер: {familyInfo.FileSizeMB:F2} МБ");
            }
        }

        private IEnumerable<RuleViolation> ValidateRevitVersion(FamilyInfo familyInfo)
        {
            // The results are kept in locals set inside the try and read after it, because C#
            // forbids yield return inside a try block that has a catch clause.
            string fileVersion = null;
            bool isTooOld = false;
            int yearNum = 0;

            // Определяем версию Revit по формату файла
            try
            {
                // Any exception from reading the file header or parsing is swallowed by the empty
                // catch. No G03 is produced and RevitVersion keeps its previous value.
                var basicInfo = BasicFileInfo.Extract(familyInfo.FilePath);
                string format = basicInfo.Format;
                
                // Takes the first run of four digits in the Format text. A null Format is replaced
                // by an empty string, which simply fails to match.
                var fileVersionMatch = Regex.Match(format ?? "", @"\d{4}");
                
                if (fileVersionMatch.Success)
                {
                    fileVersion = fileVersionMatch.Value;
                    familyInfo.RevitVersion = fileVersion;

                    if (int.TryParse(fileVersion, out int year))
                    {
                        yearNum = year;
                        // The flag is set only for a year after 2019 whose digits do not appear in
                        // the file name. For example, 2022 with "Клапан.rfa" warns, while
                        // "Клапан_2022.rfa", or any year of 2019 or earlier, does not.
                        if (year > 2019 && !familyInfo.FileName.Contains(fileVersion)) 
                        {
                            isTooOld = true;
                        }
                    }
                }
            }
            catch { }

            if (isTooOld)
            {
                yield return Warning("G03", "Версия Revit",
                    $"Семейство создано в Revit {yearNum}. Рекомендуется версия 2019 или указание версии в названии файла", null);
            }
        }

        private IEnumerable<RuleViolation> ValidateNoImports(Document familyDoc)
        {
            var collector = new FilteredElementCollector(familyDoc);
            var imports = collector.OfClass(typeof(ImportInstance)).ToElements();

            // The count covers all import instances, but only the first five names are listed in
            // the details.
            if (imports.Count > 0)
            {
                var names = imports.Cast<ImportInstance>().Select(i => i.Name).Take(5);
                yield return Error("G07", "Импорт геометрии",
                    "Семейство содержит импортированную геометрию",
                    $"Найдено импортов: {imports.Count}. Примеры: {string.Join(", ", names)}");
            }
        }

        private IEnumerable<RuleViolation> ValidateFaceBased(Document familyDoc, FamilyInfo familyInfo)
        {
            // Проверка на основу грани
            bool isFaceBased = false;
            // Any exception while reading the owner family is swallowed, and the family is then
            // treated as not face-based.
            try
            {
                var owner = familyDoc.OwnerFamily;
                if (owner != null)
                {
                    // The parameter is looked up by a raw numeric BuiltInParameter value. When it
                    // is missing, the result is null and the family stays not face-based.
                    var faceBasedParam = owner.get_Parameter((BuiltInParameter)(-1012843));
                    if (faceBasedParam != null && faceBasedParam.AsInteger() == 1) // 1 = Face based
                    {
                        familyInfo.IsFaceBased = true;
                        isFaceBased = true;
                    }
                }
            }
            catch { }

            if (isFaceBased)
            {
                yield return Error("G08", "Основа семейства",
                    "Семейство создано на основе грани",
                    "Семейство не должно быть на основе грани (face-based)");
            }
        }

        private IEnumerable<RuleViolation> ValidateTypeNames(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            // Without a family manager no type checks run and TypeCount is left unchanged.
            if (fm == null) yield break;

            var types = fm.Types.Cast<FamilyType>().ToList();
            familyInfo.TypeCount = types.Count;

            // With zero types neither branch runs, so TypeCount becomes 0 and nothing is reported.
            if (types.Count == 1)
            {
                var single = types[0];
                familyInfo.DefaultTypeName = single.Name;
                // The comparison is exact and case-sensitive, so extra spaces or a different case
                // raise G12 as an error.
                if (single.Name != "По умолчанию")
                {
                    yield return Error("G12", "Название типоразмера",
                        "Единственный типоразмер должен называться 'По умолчанию'",
                        $"Текущее название: '{single.Name}'");
                }
            }
            else if (types.Count > 1)
            {
                // Проверяем формат N - Название
                var regex = new Regex(@"^\d+\s*-\s*.+$");
                // The regex needs leading digits, a hyphen with optional spaces around it, and at
                // least one more character. "1 - Малый" and "12-А" pass, while "Тип 1" and "1 -"
                // fail.
                var nonCompliant = new List<string>();
                foreach (var t in types)
                {
                    if (!regex.IsMatch(t.Name)) nonCompliant.Add(t.Name);
                }
                if (nonCompliant.Count > 0)
                {
                    // This reuses code G12, but as a warning, unlike the single-type error above.
                    yield return Warning("G12", "Формат названий типоразмеров",
                        "Типоразмеры должны быть в формате 'N - Название'",
                        $"Неверный формат: {string.Join(", ", nonCompliant.Take(5))}");
                }
            }
        }

        private IEnumerable<RuleViolation> ValidateAllTypesHaveParameters(Document familyDoc)
        {
            // Проверка, что у всех типоразмеров заполнены обязательные параметры
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            var types = fm.Types.Cast<FamilyType>().ToList();
            // Families with one type or none skip this check entirely.
            if (types.Count <= 1) yield break; // Одиночное семейство

            var requiredParams = new[] { "GP_Единица измерения", "GP_Наименование", "GP_Обозначение" };
            var missingByType = new Dictionary<string, List<string>>();

            foreach (var type in types)
            {
                var missing = new List<string>();
                foreach (var paramName in requiredParams)
                {
                    var param = GetParameter(fm, paramName);
                    // Required parameters that are absent, or that exist as instance parameters,
                    // are skipped, so their absence produces no G13.
                    if (param == null || param.IsInstance) continue; // Только типовые параметры
                    
                    bool hasValue = type.HasValue(param);
                    // For string parameters, a stored value that is only whitespace counts as
                    // empty. Other storage types rely on HasValue alone.
                    if (hasValue && param.StorageType == StorageType.String)
                    {
                        hasValue = !string.IsNullOrWhiteSpace(type.AsString(param));
                    }
                    
                    if (!hasValue)
                        missing.Add(paramName);
                }
                if (missing.Count > 0)
                    missingByType[type.Name] = missing;
            }

            if (missingByType.Count > 0)
            {
                // Only the first three offending types are listed, e.g. "Типоразмеры с пустыми
                // параметрами: '1 - А': GP_Наименование; '2 - Б': GP_Обозначение, GP_Единица
                // измерения".
                var details = "Типоразмеры с пустыми параметрами: " +
                    string.Join("; ", missingByType.Take(3).Select(kv => $"'{kv.Key}': {string.Join(", ", kv.Value)}"));
                yield return Error("G13", "Параметры типоразмеров",
                    "Не все типоразмеры имеют заполненные обязательные параметры", details);
            }
        }
    }
}
