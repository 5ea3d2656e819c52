/*
 * Validates one family file at a time. It opens the file through the loader, records the category
 * and the file format version, adds a version-mismatch warning, then runs each validator in
 * ascending Priority order and keeps only the violations that both the settings and the rules file
 * leave enabled. Settings and rules are reloaded at the start of every Validate call, and the
 * document is closed in a finally block whether validation succeeds or throws. A failure to open
 * or an exception outside the validators marks the result as an error. An exception inside one
 * validator becomes an INTERNAL warning, and the remaining validators still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Validators;
using FamiliesInfo.Core.Helpers;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис валидации семейств
    /// </summary>
    public class ValidationService : IValidationService
    {
        private readonly IFamilyLoaderService _loader;
        /// <summary>
        /// Sorted once at construction; OrderBy is stable, so validators with equal Priority keep
        /// the order in which they were supplied.
        /// </summary>
        private readonly IReadOnlyList<IFamilyValidator> _validators;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Optional; when it is null, _rulesConfig stays null and IsRuleActive treats every rule as
        /// active.
        /// </summary>
        private readonly IValidationRulesService? _rulesService;
        /// <summary>
        /// Reassigned on every Validate call, so the values loaded in the constructor only matter
        /// until the first validation.
        /// </summary>
        private ValidationSettings _settings;
        private ValidationRulesConfig? _rulesConfig;
        private readonly Application _application;

        public ValidationService(
            IFamilyLoaderService loader,
            IEnumerable<IFamilyValidator> validators,
            ISettingsService settingsService,
            Application application,
            IValidationRulesService? rulesService = null)
        {
            _loader = loader ?? throw new ArgumentNullException(nameof(loader));
            _validators = validators?.OrderBy(v => v.Priority).ToList() 
                ?? throw new ArgumentNullException(nameof(validators));
            _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
            _application = application ?? throw new ArgumentNullException(nameof(application));
            _rulesService = rulesService;
            _settings = _settingsService.Load();
            _rulesConfig = _rulesService?.LoadRules();
        }

        /// <summary>
        /// Выполняет валидацию одного файла семейства
        /// </summary>
        public ValidationResult Validate(string filePath)
        {
            var familyInfo = new FamilyInfo(filePath);
            var result = new ValidationResult(familyInfo);
            Document? doc = null;

            // Раздел и включённые правила могли измениться в окне после создания сервиса
            _settings = _settingsService.Load();
            _rulesConfig = _rulesService?.LoadRules();

            try
            {
                // Открываем семейство
                doc = _loader.LoadFamily(filePath);
                // A null document produces an error result right away, and the finally block skips
                // CloseFamily because doc is still null.
                if (doc == null)
                {
                    result.MarkAsError("Не удалось открыть семейство. Проверьте путь и формат файла.");
                    return result;
                }

                // Получаем информацию о семействе
                ExtractFamilyInfo(doc, familyInfo);

                // Проверяем несовпадение версий
                CheckVersionMismatch(familyInfo, result);

                // Запускаем валидаторы
                foreach (var validator in _validators)
                {
                    // Не запускать, если валидатор выключен в настройках
                    if (!_settings.IsValidatorEnabled(validator.Name))
                        continue;

                    if (ShouldRunValidator(validator, familyInfo))
                    {
                        try
                        {
                            var violations = validator.Validate(doc, familyInfo);
                            // A violation is kept only if its RuleId is enabled in the settings
                            // and not marked inactive in the rules file; ids absent from the rules
                            // file count as active.
                            var filteredViolations = violations
                                .Where(v => _settings.IsRuleEnabled(v.RuleId))
                                .Where(v => IsRuleActive(v.RuleId));
                            result.AddViolations(filteredViolations);
                        }
                        catch (Exception ex)
                        {
                            // Log validator error but continue with other validators
                            result.AddViolation(new RuleViolation(
                                "INTERNAL",
                                "Ошибка валидатора " + validator.Name,
                                validator.Category,
                                "Внутренняя ошибка: " + ex.Message,
                                ViolationSeverity.Warning));
                        }
                    }
                }

                // Reached only when no exception escaped the steps above; individual validator
                // exceptions were already caught inside the loop.
                result.MarkAsValid();
            }
            catch (Exception ex)
            {
                // Errors from opening the file or from the loop itself end the checks, and only
                // the violations added before the error remain.
                result.MarkAsError("Ошибка при валидации: " + ex.Message);
            }
            finally
            {
                // Закрываем документ
                if (doc != null)
                {
                    // Runs on every path that opened a document, including after an exception, so
                    // each Validate call closes its own document.
                    _loader.CloseFamily(doc);
                }
            }

            return result;
        }

        /// <summary>
        /// Выполняет валидацию всех файлов
        /// </summary>
        public IReadOnlyList<ValidationResult> ValidateAll(IEnumerable<string> filePaths)
        {
            // Files are processed sequentially; each Validate call opens and closes its own
            // document and reloads settings and rules.
            var results = new List<ValidationResult>();

            foreach (var filePath in filePaths)
            {
                var result = Validate(filePath);
                results.Add(result);
            }

            return results;
        }

        private void ExtractFamilyInfo(Document doc, FamilyInfo familyInfo)
        {
            try
            {
                // Получаем категорию
                var owner = doc.OwnerFamily;
                if (owner != null)
                {
                    var category = owner.FamilyCategory;
                    if (category != null)
                    {
                        // The category's element id integer is cast directly to BuiltInCategory,
                        // so the cast is meaningful only for built-in categories.
                        familyInfo.Category = (BuiltInCategory)category.Id.IntegerValue;
                        familyInfo.CategoryName = category.Name;
                    }
                }

                // Получаем версию через BasicFileInfo
                try
                {
                    // Reads the file header from the path, separately from the opened document; if
                    // this fails, RevitVersion stays unset and CheckVersionMismatch does nothing.
                    var basicInfo = Autodesk.Revit.DB.BasicFileInfo.Extract(familyInfo.FilePath);
                    if (basicInfo != null)
                    {
                        familyInfo.RevitVersion = basicInfo.Format;
                    }
                }
                catch
                {
                    // Игнорируем ошибки получения версии из BasicFileInfo
                }
            }
            catch
            {
                // Игнорируем ошибки получения категории
            }
        }

        private void CheckVersionMismatch(FamilyInfo familyInfo, ValidationResult result)
        {
            if (string.IsNullOrEmpty(familyInfo.RevitVersion))
                return;

            // For example, a family format year of 2021 checked under Revit 2023 adds the warning;
            // if no year can be parsed, nothing is added.
            var familyVersionYear = RevitVersionHelper.ParseVersionYear(familyInfo.RevitVersion);
            var currentYear = GetCurrentRevitYear();

            if (familyVersionYear.HasValue && familyVersionYear.Value != currentYear)
            {
                result.AddViolation(new RuleViolation(
                    "VERSION_MISMATCH",
                    "Несовпадение версий",
                    "Общие",
                    "Семейство создано в Revit " + familyVersionYear + ", " +
                    "текущая версия " + currentYear + ". " +
                    "Результаты проверки могут быть неточными.",
                    ViolationSeverity.Warning));
            }
        }

        private int GetCurrentRevitYear()
        {
            if (int.TryParse(_application.VersionNumber, out int year))
                return year;

            // Used only when VersionNumber does not parse as an integer; family years are then
            // compared against this value.
            return 2022; // Default fallback
        }

        private bool ShouldRunValidator(IFamilyValidator validator, FamilyInfo familyInfo)
        {
            // Проверяем divisions
            var divisions = validator.ApplicableDivisions;
            // A validator runs when its divisions include None or All, or include the division
            // selected in the settings.
            if (!divisions.Contains(MepDivision.None) && !divisions.Contains(MepDivision.All) && !divisions.Contains(_settings.SelectedDivision))
                return false;

            // Проверяем категорию
            if (!familyInfo.Category.HasValue)
                return validator.Category == "Общие" || validator.Category == "Параметры";

            // With a known category the validator decides for itself; without one, only validators
            // whose Category is "Общие" or "Параметры" run.
            return validator.AppliesTo(familyInfo.Category.Value);
        }

        private bool IsRuleActive(string ruleId)
        {
            // Null when no rules service was supplied or when LoadRules returned nothing, and then
            // every rule counts as active.
            if (_rulesConfig == null)
                return true;

            // Rebuilt and searched linearly for each violation; when an id is duplicated, the
            // first match wins, searching parameter rules first and file-limit rules last.
            var rule = _rulesConfig.ParameterRules
                .Concat(_rulesConfig.ConnectorRules)
                .Concat(_rulesConfig.GeometryRules)
                .Concat(_rulesConfig.FileLimitRules)
                .FirstOrDefault(r => r.Id == ruleId);

            // An id that matches no rule counts as active, so violations such as VERSION_MISMATCH
            // or INTERNAL are not removed by this filter.
            return rule?.IsActive ?? true;
        }
    }
}
