/*
 * Lays out validation results on a given worksheet as stacked blocks, one per family. Families
 * with errors come first (most errors, then most warnings), then families with only warnings (most
 * warnings first), then a single merged line counting families with no issues. Each block is a
 * merged three-column header colored by severity, a small table of rule code, type and
 * description, and a blank spacer row. AddFamilyGroup and AddViolationsTable each take a start row
 * and return the next free row, which is how currentRow is threaded down the sheet. Ordering and
 * grouping use ViolationCount and WarningCount, while table rows come from the Violations and
 * Warnings lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Построитель листа с нарушениями
    /// </summary>
    public class ViolationsSheetBuilder
    {
        /// <summary>
        /// Создает лист с нарушениями для всех семейств
        /// </summary>
        /// <param name="sheet">Рабочий лист</param>
        /// <param name="results">Результаты валидации</param>
        public void Build(IXLWorksheet sheet, List<ValidationResult> results)
        {
            // A null sheet, null results or an empty list writes nothing and throws nothing.
            if (sheet == null || results == null || !results.Any())
                return;

            int currentRow = 1;

            // Группируем по семействам с нарушениями
            var familiesWithViolations = results
                .Where(r => r.ViolationCount > 0)
                .OrderByDescending(r => r.ViolationCount)
                .ThenByDescending(r => r.WarningCount)
                .ToList();

            // Each call returns the row after its block, which becomes the start of the next, so
            // blocks never overlap.
            foreach (var result in familiesWithViolations)
            {
                currentRow = AddFamilyGroup(sheet, result, currentRow);
            }

            // Семейства только с предупреждениями
            var familiesWithWarningsOnly = results
                .Where(r => r.ViolationCount == 0 && r.WarningCount > 0)
                .OrderByDescending(r => r.WarningCount)
                .ToList();

            foreach (var result in familiesWithWarningsOnly)
            {
                currentRow = AddFamilyGroup(sheet, result, currentRow);
            }

            // Семейства без проблем (свернутые)
            var validFamilies = results
                .Where(r => r.ViolationCount == 0 && r.WarningCount == 0)
                .ToList();

            // Clean families get no block of their own, only this one summary line at the next
            // free row.
            if (validFamilies.Any())
            {
                AddValidFamiliesSummary(sheet, validFamilies, currentRow);
            }

            // Современное оформление
            ExcelStyleHelper.AutoFitColumns(sheet, 10, 80);
        }

        /// <summary>
        /// Добавляет группу нарушений для одного семейства
        /// </summary>
        private int AddFamilyGroup(IXLWorksheet sheet, ValidationResult result, int startRow)
        {
            int currentRow = startRow;

            // Заголовок семейства
            var headerCell = sheet.Cell(currentRow, 1);
            string headerText = BuildFamilyHeaderText(result);
            headerCell.Value = headerText;
            // The text goes in column 1 before columns 1–3 are merged. Styles are applied to that
            // first cell, the one a merged range displays.
            var headerRange = sheet.Range(currentRow, 1, currentRow, 3); // Объединяем 3 колонки
            headerRange.Merge();

            // Errors take precedence over warnings; plain bold covers a result with neither.
            if (result.ViolationCount > 0)
            {
                ExcelStyleHelper.ApplyErrorStyle(headerCell);
            }
            else if (result.WarningCount > 0)
            {
                ExcelStyleHelper.ApplyWarningStyle(headerCell);
            }
            else
            {
                headerCell.Style.Font.Bold = true;
            }
            
            // Границы для заголовка
            ExcelStyleHelper.ApplyHeaderBorder(headerRange);

            currentRow++;

            // Заголовки колонок для таблицы нарушений
            if (result.ViolationCount > 0 || result.WarningCount > 0)
            {
                currentRow = AddViolationsTable(sheet, result, currentRow);
            }

            // Пустая строка между семействами
            currentRow++;

            // The returned row skips one blank spacer. Example: header at row 1 with 2 issues puts
            // the table header at row 2, issues at rows 3–4, leaves row 5 blank and returns 6.
            return currentRow;
        }

        /// <summary>
        /// Создает текст заголовка для семейства
        /// </summary>
        private string BuildFamilyHeaderText(ValidationResult result)
        {
            // A result with no errors and no warnings gets a check mark and "OK" instead of
            // counts.
            if (result.ViolationCount == 0 && result.WarningCount == 0)
            {
                return $"✓ {result.Family.FileName} — OK";
            }

            var parts = new List<string>();
            // Only nonzero counts are listed: 3 errors and 0 warnings give "▼ name (3 ошибок)".
            if (result.ViolationCount > 0)
                parts.Add($"{result.ViolationCount} ошибок");
            if (result.WarningCount > 0)
                parts.Add($"{result.WarningCount} предупреждений");

            return $"▼ {result.Family.FileName} ({string.Join(", ", parts)})";
        }

        /// <summary>
        /// Создает таблицу с нарушениями
        /// </summary>
        private int AddViolationsTable(IXLWorksheet sheet, ValidationResult result, int startRow)
        {
            int currentRow = startRow;

            // Заголовки
            var headers = new[] { "Код", "Тип", "Описание" };
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = sheet.Cell(currentRow, i + 1);
                cell.Value = headers[i];
                ExcelStyleHelper.ApplySubHeaderStyle(cell);
            }
            currentRow++;

            // Нарушения
            var allIssues = result.Violations.Select(v => (violation: v, isError: true))
                .Concat(result.Warnings.Select(w => (violation: w, isError: false)))
                .ToList();

            // Concat keeps errors ahead of warnings. The flag carried with each issue picks its
            // label and color.
            foreach (var (issue, isError) in allIssues)
            {
                sheet.Cell(currentRow, 1).Value = issue.RuleId;
                
                var typeCell = sheet.Cell(currentRow, 2);
                if (isError)
                {
                    typeCell.Value = "Ошибка";
                    ExcelStyleHelper.ApplyErrorStyle(typeCell);
                }
                else
                {
                    typeCell.Value = "Предупр.";
                    ExcelStyleHelper.ApplyWarningStyle(typeCell);
                }

                sheet.Cell(currentRow, 3).Value = issue.Description;

                currentRow++;
            }

            // Границы таблицы
            if (allIssues.Any())
            {
                // Borders run from the column-header row to the last issue row. They are skipped
                // when both lists are empty.
                var tableRange = sheet.Range(startRow, 1, currentRow - 1, 3);
                ExcelStyleHelper.ApplyTableBorders(tableRange);
            }

            return currentRow;
        }

        /// <summary>
        /// Создает сводку по семействам без проблем
        /// </summary>
        private void AddValidFamiliesSummary(IXLWorksheet sheet, List<ValidationResult> validFamilies, int startRow)
        {
            // Last block on the sheet, so no next row is returned.
            var cell = sheet.Cell(startRow, 1);
            cell.Value = $"✓ OK ({validFamilies.Count} семейств без нарушений)";
            var rangeRow = sheet.Range(startRow, 1, startRow, 3);
            rangeRow.Merge();
            ExcelStyleHelper.ApplySuccessStyle(cell);
            ExcelStyleHelper.ApplyHeaderBorder(rangeRow);
        }
    }
}
