/*
 * Declares loading and saving validation settings, plus recording and listing recently used
 * folders.
 */
using System.Collections.Generic;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Core.Services
{
    /// <summary>
    /// Сервис настроек (settings.json).
    /// </summary>
    public interface ISettingsService
    {
        ValidationSettings Load();

        void Save(ValidationSettings settings);

        void AddRecentFolder(string folderPath);

        List<string> GetRecentFolders();
    }
}
