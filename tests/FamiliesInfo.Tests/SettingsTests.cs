/*
 * Checks the user settings file and the validation rules file kept in the fixture's settings
 * folder. The SettingsService tests cover defaults, the recent folders list, and saving and
 * reloading the division and switches. The ValidationRulesService test covers the first load,
 * save, reset and an unreadable file. The last test feeds a handwritten rules file to
 * ValidationRulesValidator and compares the full list of messages.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Core.Validators;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>settings.json и validation-rules.json в папке пользователя.</summary>
    public class SettingsTests : FamilyFixture
    {
        [Fact]
        public void Settings_MissingFileGivesDefaults_RecentFoldersNewestFirstFiveNoRepeats()
        {
            var settings = Services.GetRequiredService<ISettingsService>();
            // Loaded before any file exists, so these are the defaults: HVAC and no recent
            // folders.
            var defaults = settings.Load();

            // Seven additions with "b" twice. The list keeps the newest first, moves a repeat to
            // the front instead of adding it again, and keeps five entries, dropping "a".
            foreach (var folder in new[] { "a", "b", "c", "d", "e", "b", "f" })
                settings.AddRecentFolder(Path.Combine(Folder, folder));

            Assert.Equal(MepDivision.HVAC, defaults.SelectedDivision);
            Assert.Empty(defaults.RecentFolders);
            Assert.Equal(new[] { "f", "b", "e", "d", "c" }, settings.GetRecentFolders().Select(Path.GetFileName));
            // AddRecentFolder writes settings.json itself; Save is never called in this test.
            Assert.Contains("\"RecentFolders\"", File.ReadAllText(Path.Combine(SettingsFolder, "settings.json")));
        }

        [Fact]
        public void Settings_DivisionValidatorsAndRulesSurviveSaveAndLoad()
        {
            var settings = Services.GetRequiredService<ISettingsService>();
            var saved = settings.Load();
            saved.SelectedDivision = MepDivision.LowCurrent;
            saved.EnabledValidators["Геометрия"] = false;
            saved.EnabledRules["G04"] = false;
            settings.Save(saved);

            // A new SettingsService instance reads the file, so these values come from disk and
            // not from the first instance.
            var loaded = new SettingsService().Load();

            Assert.Equal(MepDivision.LowCurrent, loaded.SelectedDivision);
            Assert.False(loaded.IsValidatorEnabled("Геометрия"));
            // A validator or rule with no entry in the switch dictionaries counts as enabled.
            Assert.True(loaded.IsValidatorEnabled("Общие требования"));
            Assert.False(loaded.IsRuleEnabled("G04"));
            Assert.True(loaded.IsRuleEnabled("G05"));
        }

        [Fact]
        public void Rules_FirstLoadWritesDefaults_LaterLoadsReadFile_ResetRestores_UnreadableFileKept()
        {
            var service = new ValidationRulesService();
            var path = Path.Combine(SettingsFolder, "validation-rules.json");

            // The first load creates validation-rules.json filled with the defaults.
            var first = service.LoadRules();
            Assert.True(File.Exists(path));
            first.ParameterRules.Single(r => r.Id == "P06").IsActive = false;
            first.ConnectorRules.Single(r => r.Id == "C01").SetParameter("MinCount", 5);
            service.SaveRules(first);
            // A fresh service reads back the saved changes. F01's ErrorValue of 10.0 is an
            // untouched default that also survives the round trip.
            var second = new ValidationRulesService().LoadRules();
            // ResetToDefaults makes the next load return P06 as active again.
            service.ResetToDefaults();
            var reset = service.LoadRules();
            // Truncated JSON: loading falls back to the six default parameter rules and leaves the
            // broken file as it was.
            File.WriteAllText(path, "{ \"version\": ");
            var unreadable = service.LoadRules();

            Assert.Equal(new[] { "P01", "P02", "P03", "P04", "P05", "P06" }, first.ParameterRules.Select(r => r.Id));
            Assert.False(second.ParameterRules.Single(r => r.Id == "P06").IsActive);
            Assert.Equal(5, second.ConnectorRules.Single(r => r.Id == "C01").GetParameter<int>("MinCount"));
            Assert.Equal(10.0, second.FileLimitRules.Single(r => r.Id == "F01").GetParameter<double>("ErrorValue"));
            Assert.True(reset.ParameterRules.Single(r => r.Id == "P06").IsActive);
            Assert.Equal(6, unreadable.ParameterRules.Count);
            Assert.Equal("{ \"version\": ", File.ReadAllText(path));
        }

        [Fact]
        public void RulesValidator_ReportsEmptyAndDuplicateIdsAndBadLimits()
        {
            // Written by hand with one error of each kind, plus a connector rule that reuses the
            // parameter id "P01".
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(SettingsFolder).FullName, "validation-rules.json"), """
                { "parameterRules": [ { "id": "P01", "name": "GP_Наименование", "category": "All" }, { "id": "", "name": "Без кода", "category": "All" } ],
                  "connectorRules": [ { "id": "P01", "name": "Коннекторы", "category": "All", "parameters": { "MinCount": 5, "MaxCount": 2 } } ],
                  "geometryRules": [ { "id": "G01", "name": "", "category": "" } ],
                  "fileLimitRules": [ { "id": "F01", "name": "Размер", "category": "All", "parameters": { "WarningValue": -1, "ErrorValue": -2 } } ] }
                """);
            var rules = new ValidationRulesService().LoadRules();

            var errors = ValidationRulesValidator.Validate(rules.ParameterRules, rules.ConnectorRules, rules.GeometryRules, rules.FileLimitRules);

            // Messages come in section order: parameter, connector, geometry, limit. The connector
            // "P01" is reported as a duplicate of the parameter rule, so ids are compared across
            // sections. MaxCount 2 below MinCount 5 and ErrorValue -2 below WarningValue -1 are
            // reported with their values. Of the two negative limits, only WarningValue gets the
            // negative-value message.
            Assert.Equal(new List<string>
            {
                "Параметр: ID не может быть пустым",
                "Коннектор: Дублирующийся ID 'P01'",
                "Коннектор [P01]: MaxCount (2) не может быть меньше MinCount (5)",
                "Геометрия [G01]: Имя не может быть пустым",
                "Геометрия [G01]: Категория не может быть пустой",
                "Лимит [F01]: WarningValue не может быть отрицательным",
                "Лимит [F01]: ErrorValue (-2) не может быть меньше WarningValue (-1)"
            }, errors);
        }
    }
}
