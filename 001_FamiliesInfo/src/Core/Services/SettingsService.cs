/*
 * Keeps ValidationSettings as indented JSON in a per-user application-data file and keeps a
 * most-recent-first list of up to five folders. Each method reloads from disk and keeps nothing in
 * memory, so every change is a load–modify–save cycle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly string _settingsPath;

        public SettingsService()
        {
            _settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FamiliesInfo", "settings.json");
        }

        /// <summary>
        /// A missing file or a file holding JSON null gives default settings. Malformed JSON throws
        /// JsonException to the caller.
        /// </summary>
        public ValidationSettings Load()
        {
            if (!File.Exists(_settingsPath))
            {
                return new ValidationSettings();
            }

            string json = File.ReadAllText(_settingsPath);
            var settings = JsonSerializer.Deserialize<ValidationSettings>(json);
            return settings ?? new ValidationSettings();
        }

        public void Save(ValidationSettings settings)
        {
            string dir = Path.GetDirectoryName(_settingsPath);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            string json = JsonSerializer.Serialize(settings, options);
            File.WriteAllText(_settingsPath, json);
        }

        /// <summary>
        /// Moves a folder to the front without duplicating it and trims the list to five. For
        /// example, adding F to [A,B,C,D,E] gives [F,A,B,C,D], and adding C gives [C,A,B,D,E].
        /// </summary>
        public void AddRecentFolder(string folderPath)
        {
            var settings = Load();
            settings.RecentFolders.Remove(folderPath);
            settings.RecentFolders.Insert(0, folderPath);
            while (settings.RecentFolders.Count > 5)
            {
                settings.RecentFolders.RemoveAt(5);
            }
            Save(settings);
        }

        /// <summary>
        /// Changes to the returned list are not saved unless the caller passes the settings to
        /// Save.
        /// </summary>
        public List<string> GetRecentFolders()
        {
            var settings = Load();
            return settings.RecentFolders;
        }
    }
}
