/*
 * Exports each size table of the open family to its own CSV file, with one save dialog per table.
 * ExecuteInternal asks the family's FamilySizeTableManager for table names and turns each table
 * into semicolon-separated text with BuildCsvContent and its cell helpers. It then writes that
 * text through SaveToFile. Cancelling a dialog stops the loop, so only the tables before it are
 * written, and the result counts the written tables and lists their names.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;

namespace FamilyTools.Core.Tools.Export
{
    /// <summary>
    /// Tool for exporting family size table to CSV
    /// </summary>
    public class ExportFamilySizeTableTool : BaseTool
    {
        public override string Name => "Экспорт таблиц выбора";
        public override string Description => "Экспортирует таблицы выбора типоразмеров в CSV формат";
        public override ToolCategory Category => ToolCategory.Export;

        protected override ToolResult ExecuteInternal()
        {
            var sizeTableManager = FamilySizeTableManager.GetFamilySizeTableManager(
                Document, 
                Document.OwnerFamily.Id);

            // A missing manager is treated like a family without tables, so the loop below never
            // sees a null manager: an empty name list returns before it.
            var tableNames = sizeTableManager?.GetAllSizeTableNames() ?? new List<string>();
            
            if (tableNames.Count == 0)
            {
                return ToolResult.NoChanges("В семействе нет таблиц выбора типоразмеров");
            }

            var exportedCount = 0;
            var exportedFiles = new List<string>();

            foreach (var tableName in tableNames)
            {
                var table = sizeTableManager.GetSizeTable(tableName);
                var content = BuildCsvContent(table);

                // A cancelled dialog ends the export; tables after it are neither asked about nor
                // counted.
                if (!SaveToFile(tableName, content))
                    break;

                exportedCount++;
                exportedFiles.Add(tableName);
            }

            // Zero here means the first dialog was cancelled, because the name list is known to be
            // non-empty.
            if (exportedCount == 0)
            {
                return ToolResult.NoChanges("Экспорт отменён");
            }

            var result = ToolResult.Success(
                $"Экспортировано таблиц: {exportedCount}",
                exportedCount);
            // Details holds table names, not the paths chosen in the dialogs.
            result.Details = exportedFiles;
            return result;
        }

        /// <summary>
        /// Produces one header line plus one line per table row, each with NumberOfColumns values
        /// joined by ';', and joins the lines with the environment newline.
        /// </summary>
        private string BuildCsvContent(FamilySizeTable table)
        {
            var lines = new List<string>();

            // Headers
            var headers = new List<string>();
            for (var col = 0; col < table.NumberOfColumns; col++)
            {
                headers.Add(GetHeaderCellValue(table, col));
            }
            lines.Add(string.Join(";", headers));

            // Data rows
            for (var row = 0; row < table.NumberOfRows; row++)
            {
                var rowData = new List<string>();
                for (var col = 0; col < table.NumberOfColumns; col++)
                {
                    rowData.Add(GetDataCellValue(table, row, col));
                }
                lines.Add(string.Join(";", rowData));
            }

            return string.Join(System.Environment.NewLine, lines);
        }

        private string GetHeaderCellValue(FamilySizeTable table, int column)
        {
            var columnHeader = table.GetColumnHeader(column);
            var typeCatalogString = string.Empty;
            var displayUnits = string.Empty;

            // Column 0 with no unit type keeps just its name. Any other such column gets the
            // catalog string OTHER, e.g. header "Width#OTHER#" when display units are undefined
            // too, since displayUnits stays empty but both '#' separators are still written.
            if (columnHeader.UnitType != UnitType.UT_Undefined)
            {
                typeCatalogString = UnitUtils.GetTypeCatalogString(columnHeader.UnitType);
            }
            else if (column != 0)
            {
                typeCatalogString = "OTHER";
            }

            if (columnHeader.DisplayUnitType != DisplayUnitType.DUT_UNDEFINED)
            {
                displayUnits = UnitUtils.GetTypeCatalogString(columnHeader.DisplayUnitType);
            }

            if (typeCatalogString.Length > 0)
            {
                return columnHeader.Name + "#" + typeCatalogString + "#" + displayUnits;
            }
            return columnHeader.Name;
        }

        private string GetDataCellValue(FamilySizeTable table, int row, int column)
        {
            return table.AsValueString(row, column);
        }

        private bool SaveToFile(string fileName, string content)
        {
            using var dialog = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Файл Microsoft Excel, содержащий значения, разделенные запятыми (.csv)|*.csv",
                FileName = fileName
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The file is overwritten rather than appended to, and WriteLine adds a final
                    // newline after the last row.
                    using var writer = new StreamWriter(dialog.FileName, false, Encoding.Default);
                    writer.WriteLine(content);
                    return true;
                }
                catch (System.Exception ex)
                {
                    // Write errors are rethrown as IOException carrying the chosen path, so they
                    // leave ExecuteInternal instead of counting as a cancel.
                    throw new IOException($"Не удалось сохранить {dialog.FileName}: {ex.Message}", ex);
                }
            }
            return false;
        }
    }
}
