/*
 * Saves the family under a new name in the same folder and with the same extension, then
 * optionally deletes the old file. The name follows FileNameFormat: organization code, category
 * abbreviation, the current type's values of GP_Наименование, GP_Завод изготовитель and
 * GP_Обозначение, and a short Revit version. Characters not allowed in file names are replaced
 * before saving.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.UI;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Naming
{
    /// <summary>
    /// Tool for renaming family based on GP parameters
    /// </summary>
    public class RenameFamilyTool : BaseTool
    {
        private const string Organization = "Р1";
        private const string FileNameFormat = "{0}_{1}_{2}_{3}_{4}_V{5}";

        private static readonly Dictionary<string, string> CategoryAbbreviations = new()
        {
            { "Оборудование", "ОБР" },
            { "Сантехнические приборы", "СНП" },
            { "Соединительные детали трубопроводов", "СДТ" },
            { "Арматура трубопроводов", "АРТ" },
            { "Арматура воздуховодов", "АРВ" }
        };

        private static readonly Dictionary<char, char> InvalidCharReplacements = new()
        {
            { '*', 'x' }
        };

        public override string Name => "Переименовать семейство";
        public override string Description => "Переименовывает семейство согласно GP-параметрам";
        public override ToolCategory Category => ToolCategory.Naming;

        protected override ToolResult ExecuteInternal()
        {
            var categoryName = Document.OwnerFamily.FamilyCategory.Name;

            // Only the five categories in CategoryAbbreviations can be renamed; any other category
            // name stops the tool before anything is saved.
            if (!CategoryAbbreviations.ContainsKey(categoryName))
            {
                return ToolResult.Failure($"Отсутствует сокращение для категории:\n{categoryName}");
            }

            // Drops the first two characters of the Revit version number, e.g. "2022" becomes
            // "22", giving a suffix like "_V22".
            var version = Document.Application.VersionNumber.Substring(2);
            var manager = FamilyManager;
            var currentType = manager.CurrentType;

            var fileName = string.Format(FileNameFormat,
                Organization,
                CategoryAbbreviations[categoryName],
                currentType.AsString(manager.get_Parameter("GP_Наименование")),
                currentType.AsString(manager.get_Parameter("GP_Завод изготовитель")),
                currentType.AsString(manager.get_Parameter("GP_Обозначение")),
                version);

            // '*' becomes 'x' (so "100*50" turns into "100x50") and every other invalid file-name
            // character becomes '-'.
            foreach (var invalidChar in Path.GetInvalidFileNameChars())
            {
                var replacement = InvalidCharReplacements.ContainsKey(invalidChar)
                    ? InvalidCharReplacements[invalidChar]
                    : '-';
                fileName = fileName.Replace(invalidChar, replacement);
            }

            var sourcePath = Document.PathName;
            var targetPath = Path.Combine(Path.GetDirectoryName(sourcePath), fileName + Path.GetExtension(sourcePath));

            // Called directly rather than through RunInTransaction, since Revit does not allow
            // saving while a transaction is open.
            Document.SaveAs(targetPath);

            // Ask about deleting old file
            var dialog = new TaskDialog("Удаление")
            {
                MainInstruction = "Удалить старую версию документа?"
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Да");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Нет");

            // The old file is deleted only on the first link. Choosing "Нет" or closing the dialog
            // keeps it, and success is reported either way.
            if (dialog.Show() == TaskDialogResult.CommandLink1)
            {
                File.Delete(sourcePath);
            }

            return ToolResult.Success($"Семейство переименовано: {fileName}", 1);
        }
    }
}
