/*
 * Gives each test class instance its own temporary folder and points XDG_CONFIG_HOME at an appdata
 * folder inside it, where the settings are kept. The service container is built lazily with the
 * add-in command's BuildServices and a stub Application for 2024, and Validate and SelectDivision
 * share it. Validate writes the JSON to a file in the folder and validates that path. Dispose
 * tears down the container, restores the variable and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;
using FamiliesInfo.App;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FamiliesInfo.Tests
{
    /// <summary>
    /// Временная папка: в ней файлы семейств и папка настроек пользователя (ApplicationData),
    /// контейнер собирается тем же методом, что и в команде надстройки.
    /// </summary>
    public abstract class FamilyFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the value before it
        /// is overwritten and lets Dispose restore it, including null, which unsets the variable.
        /// </summary>
        private readonly string? _savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private ServiceProvider? _services;

        protected FamilyFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "familiesinfo-" + Guid.NewGuid().ToString("N"));
            AppData = Path.Combine(Folder, "appdata");
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        protected string Folder { get; }
        protected string AppData { get; }
        protected string SettingsFolder => Path.Combine(AppData, "FamiliesInfo");

        /// <summary>
        /// Built on first use, after the constructor has set XDG_CONFIG_HOME, so all calls within
        /// one test share this container.
        /// </summary>
        protected IServiceProvider Services => _services ??= FamiliesInfoCommand.BuildServices(new Application("2024"));

        protected string Write(string fileName, string json)
        {
            var path = Path.Combine(Folder, fileName);
            File.WriteAllText(path, json);
            return path;
        }

        protected ValidationResult Validate(string fileName, string json)
            => Services.GetRequiredService<IValidationService>().Validate(Write(fileName, json));

        protected ValidationResult Validate(string fileName, JsonObject family) => Validate(fileName, family.ToJsonString());

        protected ValidationResult Validate(JsonObject family) => Validate(Families.AirTerminalFile, family);

        /// <summary>Коды правил нарушений и предупреждений, по порядку.</summary>
        protected static string[] Ids(ValidationResult result)
            => result.Violations.Concat(result.Warnings).Select(v => v.RuleId).Distinct().OrderBy(id => id, StringComparer.Ordinal).ToArray();

        /// <summary>Записывает settings.json с выбранным разделом (как его сохраняет окно).</summary>
        protected void SelectDivision(MepDivision division)
        {
            var settingsService = Services.GetRequiredService<ISettingsService>();
            var settings = settingsService.Load();
            settings.SelectedDivision = division;
            settingsService.Save(settings);
        }

        public void Dispose()
        {
            // The container exists only if a test touched Services.
            _services?.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _savedConfigHome);
            // Recursive delete removes the family files and the settings folder with it.
            Directory.Delete(Folder, true);
        }
    }
}
