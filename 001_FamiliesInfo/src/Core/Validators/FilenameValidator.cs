/*
 * Checks a family's file name and returns every violation found as one list, in a fixed order.
 * Format and forbidden-character checks use the NamingConfig from the naming service, or a default
 * config when there is no service. The catalog prefix check runs only when the service is loaded.
 * The later rules split the name on '_' into "Р1_code_name_manufacturer…" parts and compare them
 * with the category, with the GP_ parameters of the current type and with the nested families
 * already collected in FamilyInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;

namespace FamiliesInfo.Core.Validators
{
    /// <summary>
    /// Валидатор наименования файла.
    /// Применяется ко всем семействам.
    /// Использует NamingService для проверки по справочнику наименований.
    /// </summary>
    public class FilenameValidator : BaseValidator
    {
        private readonly INamingService _namingService;

        /// <summary>
        /// With no service, the config falls back to a new NamingConfig and the catalog check
        /// (NM03) is skipped.
        /// </summary>
        public FilenameValidator() : this(null) { }

        public FilenameValidator(INamingService namingService)
        {
            _namingService = namingService;
        }

        public override string Name => "Наименование файла";
        public override string Category => "Наименование";
        // После NestedFamilyValidator (25): F07 читает собранные им вложенные семейства
        public override int Priority => 26;

        public override IEnumerable<RuleViolation> Validate(Document familyDoc, FamilyInfo familyInfo)
        {
            // Each check is a lazy iterator, and AddRange runs it fully, so the output order
            // follows the call order below.
            var violations = new List<RuleViolation>();
            
            // Load validation config
            var config = _namingService?.GetConfig() ?? new NamingConfig();

            // Проверка формата имени файла
            violations.AddRange(ValidateFilenameFormat(familyInfo, config));
            
            // Проверка запрещённых символов
            violations.AddRange(ValidateForbiddenCharacters(familyInfo, config));
            
            // Проверка по справочнику наименований
            violations.AddRange(ValidateNamingCatalog(familyInfo));

            // Старые правила валидации
            violations.AddRange(ValidatePrefix(familyInfo));
            // Each structural check splits the name separately. A name with fewer than three parts
            // gets F06, and the later field checks quietly return nothing for it.
            violations.AddRange(ValidateMinimumParts(familyInfo));
            violations.AddRange(ValidateCategoryCode(familyInfo));
            violations.AddRange(ValidateCategoryMatch(familyInfo));
            violations.AddRange(ValidateNameMatch(familyDoc, familyInfo));
            violations.AddRange(ValidateManufacturerMatch(familyDoc, familyInfo));
            violations.AddRange(ValidateComplexTag(familyInfo));

            return violations;
        }

        /// <summary>
        /// Проверка формата имени файла (длина, расширение).
        /// </summary>
        private IEnumerable<RuleViolation> ValidateFilenameFormat(FamilyInfo familyInfo, NamingConfig config)
        {
            var fileNameWithoutExt = familyInfo.FileNameWithoutExtension;
            
            // Проверка длины имени
            if (fileNameWithoutExt.Length < config.MinNameLength)
            {
                // Length is counted without the extension, so "Р1_АРВ_Клапан.rfa" has length 13.
                // Both length checks share code NM01 and can fire together only if MinNameLength
                // is greater than MaxNameLength.
                yield return Error("NM01", "Длина имени файла",
                    $"Имя файла слишком короткое (минимум {config.MinNameLength} символов)",
                    $"Текущая длина: {fileNameWithoutExt.Length} символов");
            }
            
            if (fileNameWithoutExt.Length > config.MaxNameLength)
            {
                yield return Error("NM01", "Длина имени файла",
                    $"Имя файла слишком длинное (максимум {config.MaxNameLength} символов)",
                    $"Текущая длина: {fileNameWithoutExt.Length} символов");
            }
            
            // Проверка расширения .rfa
            if (!familyInfo.FileName.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase))
            {
                // The extension is checked on the full file name without regard to case, so ".RFA"
                // passes.
                yield return Error("NM01", "Расширение файла",
                    "Файл должен иметь расширение .rfa",
                    $"Текущее имя файла: {familyInfo.FileName}");
            }
            
            // Проверка формата по паттерну (буквы, цифры, пробелы, дефис, подчеркивание)
            if (!string.IsNullOrEmpty(config.FileNamePattern))
            {
                // The result is held in a variable and yielded after the try block because C# does
                // not allow yield return inside a try that has a catch.
                RuleViolation patternViolation = null;
                try
                {
                    // Unlike the length check, the pattern is matched against the full name
                    // including ".rfa". IsMatch succeeds on any matching substring unless the
                    // pattern is anchored.
                    var regex = new Regex(config.FileNamePattern);
                    if (!regex.IsMatch(familyInfo.FileName))
                    {
                        patternViolation = Error("NM01", "Формат имени файла",
                            "Имя файла содержит недопустимые символы",
                            "Разрешены только буквы (кириллица, латиница), цифры, пробелы, дефис и подчеркивание. Текущее имя: " + familyInfo.FileName);
                    }
                }
                catch (System.Exception)
                {
                    // Invalid regex - skip validation
                }
                if (patternViolation != null)
                    yield return patternViolation;
            }
        }

        /// <summary>
        /// Проверка запрещённых символов в имени файла.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateForbiddenCharacters(FamilyInfo familyInfo, NamingConfig config)
        {
            var fileName = familyInfo.FileName;
            // Every configured forbidden character found in the full name goes into a single NM02.
            // For example, with '?' and '*' configured, "a?b*.rfa" reports "'?', '*'".
            var foundForbidden = config.ForbiddenCharacters.Where(ch => fileName.Contains(ch)).ToList();
            
            if (foundForbidden.Any())
            {
                yield return Error("NM02", "Запрещенные символы",
                    "Имя файла содержит запрещенные символы",
                    $"Найдены символы: {string.Join(", ", foundForbidden.Select(ch => $"'{ch}'"))}. Текущее имя: {fileName}");
            }
        }

        /// <summary>
        /// Проверка наименования по справочнику.
        /// </summary>
        private IEnumerable<RuleViolation> ValidateNamingCatalog(FamilyInfo familyInfo)
        {
            // Если NamingService не загружен, пропускаем эту проверку
            if (_namingService == null || !_namingService.IsLoaded)
                yield break;

            var name = familyInfo.FileNameWithoutExtension;
            // The config is read again here rather than passed in, because this check runs only
            // when the service exists.
            var config = _namingService.GetConfig();
            
            // Проверяем категорию
            var foundCategory = false;
            foreach (var cat in config.Categories)
            {
                // The prefix match ignores case and stops at the first matching category.
                if (name.StartsWith(cat.CategoryName, StringComparison.OrdinalIgnoreCase))
                {
                    foundCategory = true;
                    break;
                }
            }
            
            // An empty category list gives no warning, even though nothing matched.
            if (!foundCategory && config.Categories.Any())
            {
                yield return Warning("NM03", "Соответствие справочнику", 
                    "Имя файла не начинается с категории из справочника наименований",
                    $"Текущее имя: {name}. Загружено категорий: {config.Categories.Count}");
            }
        }

        private IEnumerable<RuleViolation> ValidatePrefix(FamilyInfo familyInfo)
        {
            var name = familyInfo.FileNameWithoutExtension;
            // The comparison is ordinal and case-sensitive, so "р1_" fails.
            if (!name.StartsWith("Р1_", StringComparison.Ordinal))
            {
                yield return Error("F01", "Префикс имени файла",
                    "Имя файла должно начинаться с 'Р1_'",
                    "Текущее имя: " + name);
            }
        }

        private IEnumerable<RuleViolation> ValidateCategoryCode(FamilyInfo familyInfo)
        {
            // parts[1] is taken as the category code. With fewer than two parts this check is
            // skipped, and F06 covers that case.
            var parts = familyInfo.FileNameWithoutExtension.Split('_');
            if (parts.Length < 2)
                yield break;

            var code = parts[1];
            if (!CategoryCodes.ValidCodes.Contains(code))
            {
                yield return Error("F02", "Код категории",
                    $"Неизвестный код категории '{code}'",
                    "Допустимые коды: АРВ, АРТ, ВЗР, ОБР, СДВ, СДТ, СНП, СПР, ОСВ, ЭЛО, ЭЛП");
            }
        }

        private IEnumerable<RuleViolation> ValidateCategoryMatch(FamilyInfo familyInfo)
        {
            if (!familyInfo.Category.HasValue)
                yield break;

            var parts = familyInfo.FileNameWithoutExtension.Split('_');
            if (parts.Length < 2)
                yield break;

            var code = parts[1];
            // A code that is not in the map gives nothing here, since F02 already reports unknown
            // codes. Only a known code that names a different category leads to F03.
            if (!CategoryCodes.CodeToCategory.TryGetValue(code, out var expectedCategory))
                yield break;

            if (familyInfo.Category.Value != expectedCategory)
            {
                // "?" is shown when the family's actual category has no code of its own.
                var expectedCode = CategoryCodes.CategoryToCode.TryGetValue(familyInfo.Category.Value, out var c) ? c : "?";
                yield return Warning("F03", "Соответствие категории",
                    $"Код в имени '{code}' не соответствует категории семейства",
                    $"Категория семейства ожидает код '{expectedCode}'");
            }
        }

        private IEnumerable<RuleViolation> ValidateMinimumParts(FamilyInfo familyInfo)
        {
            var parts = familyInfo.FileNameWithoutExtension.Split('_');
            // For example, "Р1_АРВ" splits into 2 parts and gets F06.
            if (parts.Length < 3)
            {
                yield return Error("F06", "Структура имени файла",
                    "Имя файла должно содержать минимум 3 части: Р1_Категория_Наименование",
                    $"Текущее количество частей: {parts.Length}");
            }
        }

        private IEnumerable<RuleViolation> ValidateNameMatch(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            var nameParam = GetParameter(fm, "GP_Наименование");
            if (nameParam == null) yield break;

            string paramValue = null;
            // The value comes only from the current type and only for string storage. Otherwise it
            // stays null, and the check is skipped just as for a blank value.
            if (fm.CurrentType != null && nameParam.StorageType == StorageType.String)
                paramValue = fm.CurrentType.AsString(nameParam);

            if (string.IsNullOrWhiteSpace(paramValue)) yield break;

            // Извлекаем поле "Наименование" из имени файла
            var fileNameField = ExtractNameField(familyInfo.FileNameWithoutExtension);
            if (string.IsNullOrEmpty(fileNameField)) yield break;

            // Both sides are trimmed and compared without regard to case.
            if (!string.Equals(fileNameField.Trim(), paramValue.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                yield return Warning("F04", "Наименование в имени файла",
                    "Поле 'Наименование' в имени файла не совпадает с GP_Наименование",
                    $"В имени: '{fileNameField}', GP_Наименование: '{paramValue}'");
            }
        }

        private IEnumerable<RuleViolation> ValidateManufacturerMatch(Document familyDoc, FamilyInfo familyInfo)
        {
            var fm = GetFamilyManager(familyDoc);
            if (fm == null) yield break;

            var makerParam = GetParameter(fm, "GP_Завод изготовитель");
            if (makerParam == null) yield break;

            string paramValue = null;
            if (fm.CurrentType != null && makerParam.StorageType == StorageType.String)
                paramValue = fm.CurrentType.AsString(makerParam);

            if (string.IsNullOrWhiteSpace(paramValue)) yield break;

            // Извлекаем поле "Изготовитель" из имени файла
            var fileNameField = ExtractManufacturerField(familyInfo.FileNameWithoutExtension);
            if (string.IsNullOrEmpty(fileNameField)) yield break;

            if (!string.Equals(fileNameField.Trim(), paramValue.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                yield return Warning("F05", "Изготовитель в имени файла",
                    "Поле 'Изготовитель' в имени файла не совпадает с GP_Завод изготовитель",
                    $"В имени: '{fileNameField}', GP_Завод изготовитель: '{paramValue}'");
            }
        }

        private static string ExtractNameField(string fileNameWithoutExt)
        {
            var parts = fileNameWithoutExt.Split('_');
            if (parts.Length < 3) return null;

            // Находим первую часть после категории, которая не является известным тегом
            for (int i = 2; i < parts.Length; i++)
            {
                // Known tags between the code and the name are skipped. For parts [Р1, code, T,
                // Name, Maker] with T a known tag, "Name" is returned. If every part is a tag, the
                // result is null.
                if (!CategoryCodes.KnownTags.Contains(parts[i]))
                    return parts[i];
            }
            return null;
        }

        private static string ExtractManufacturerField(string fileNameWithoutExt)
        {
            var parts = fileNameWithoutExt.Split('_');
            // At least four parts are needed. The manufacturer is the part right after the name
            // field, so null is returned when the name field is the last part.
            if (parts.Length < 4) return null;

            // Находим первую часть после категории, которая не является известным тегом
            int nameIdx = -1;
            for (int i = 2; i < parts.Length; i++)
            {
                if (!CategoryCodes.KnownTags.Contains(parts[i]))
                {
                    nameIdx = i;
                    break;
                }
            }

            // Изготовитель - часть после Наименования
            if (nameIdx >= 0 && nameIdx + 1 < parts.Length)
                return parts[nameIdx + 1];

            return null;
        }

        private IEnumerable<RuleViolation> ValidateComplexTag(FamilyInfo familyInfo)
        {
            // Only nested families marked IncludeInSchedule count. When there are none, no tag is
            // required.
            var nestedShared = familyInfo.NestedFamilies.Where(n => n.IncludeInSchedule).ToList();

            if (nestedShared.Count == 0)
                yield break;

            var parts = familyInfo.FileNameWithoutExtension.Split('_');
            if (parts.Length < 3) yield break;

            var hasComplexTag = false;
            for (int i = 2; i < parts.Length; i++)
            {
                var part = parts[i];
                // A part counts as the complex tag when it equals "К" or has "К" as one of its
                // hyphen-separated pieces, as in "Т-К".
                if (part == "К" || part.Split('-').Any(t => t == "К"))
                {
                    hasComplexTag = true;
                    break;
                }
                // The scan stops at the first part that is neither a known tag nor hyphenated,
                // which is the name field, so a "К" after the name is not counted.
                if (!CategoryCodes.KnownTags.Contains(part) && !part.Contains("-"))
                    break;
            }

            if (!hasComplexTag)
            {
                // The message lists at most the first three nested family names.
                yield return Warning("F07", "Метка комплексного семейства",
                    "Семейство содержит вложенные Shared, но не имеет метку 'К'",
                    "Вложенные Shared: " + string.Join(", ", nestedShared.Take(3).Select(n => n.Name)));
            }
        }
    }
}
