/*
 * Fills one worksheet with a summary of a list of validation results: a title and timestamp, four
 * count cards, a per-category count table and a table of the five most frequent rule violations.
 * Build runs these steps in a fixed order, starting with the sheet-wide font settings. Every step
 * reads the same results list and writes to fixed cell positions. The title rows and the card
 * strip cover columns 1–8. From row 8 down, the category table uses columns 1–4 and the violations
 * table uses columns 5–8 on the same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Builds the Dashboard sheet with KPI cards and statistics.
    /// Provides a high-level executive summary of validation results.
    /// </summary>
    public class DashboardBuilder
    {
        /// <summary>
        /// Holds a reference to the caller's list, which every step reads and none changes.
        /// </summary>
        private readonly List<ValidationResult> _results;
        private readonly IXLWorksheet _sheet;

        /// <summary>
        /// Creates a new DashboardBuilder.
        /// </summary>
        /// <param name="sheet">Target sheet.</param>
        /// <param name="results">Validation results.</param>
        public DashboardBuilder(IXLWorksheet sheet, List<ValidationResult> results)
        {
            _sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            _results = results ?? throw new ArgumentNullException(nameof(results));
        }

        /// <summary>
        /// Builds the complete dashboard.
        /// </summary>
        public void Build()
        {
            // FormatSheet runs first so that the fonts the later steps set on individual cells are
            // applied over the sheet default rather than before it.
            FormatSheet();
            BuildHeader();
            BuildKpiCards();
            BuildCategoryStatistics();
            BuildTopViolations();
        }

        /// <summary>
        /// Builds the title header.
        /// </summary>
        private void BuildHeader()
        {
            _sheet.Cell(1, 1).Value = "ОТЧЁТ ПРОВЕРКИ СЕМЕЙСТВ MEP";
            // The title is merged across columns 1–8, the same width as the four two-column cards
            // below it.
            _sheet.Range(1, 1, 1, 8).Merge();
            
            var titleCell = _sheet.Cell(1, 1);
            ExcelStyleHelper.ApplySectionHeaderStyle(titleCell);
            titleCell.Style.Font.SetFontSize(16);
            titleCell.Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
            
            // Row 1 is made taller to fit the 16pt title.
            _sheet.Row(1).Height = 30;

            // Date row
            _sheet.Cell(2, 1).Value = $"Дата: {DateTime.Now:dd.MM.yyyy HH:mm}";
            // The date line uses the local clock, formatted as day.month.year with 24-hour time,
            // and is merged to the same eight columns.
            _sheet.Range(2, 1, 2, 8).Merge();
            
            var dateCell = _sheet.Cell(2, 1);
            ExcelStyleHelper.ApplySubHeaderStyle(dateCell);
            dateCell.Style.Font.SetFontColor(ColorScheme.TextSecondary);
            
            _sheet.Row(2).Height = 20;
        }

        /// <summary>
        /// Builds 4 KPI cards with key metrics.
        /// </summary>
        private void BuildKpiCards()
        {
            var total = _results.Count;
            // Both Valid and ValidWithWarnings count as passed. A status outside the four checked
            // here is included only in the total, so the three lower cards need not add up to it.
            var passed = _results.Count(r => r.Status == ValidationStatus.Valid || r.Status == ValidationStatus.ValidWithWarnings);
            var violations = _results.Count(r => r.Status == ValidationStatus.Invalid);
            var errors = _results.Count(r => r.Status == ValidationStatus.Error);

            var kpiData = new[]
            {
                ("Всего", total, ColorScheme.Primary),
                ("Валидных", passed, ColorScheme.Success),
                ("Нарушений", violations, ColorScheme.Warning),
                ("Ошибок", errors, ColorScheme.Error)
            };

            // The cards start at row 4, leaving row 3 empty below the date.
            int row = 4;
            int col = 1;

            foreach (var (label, value, color) in kpiData)
            {
                // Large number (24pt bold)
                _sheet.Cell(row, col).Value = value;
                // Each card is two columns wide. The number fills a merged 2×2 block on rows 4–5,
                // and its label fills a 1×2 block on row 6. With col stepping through 1, 3, 5 and
                // 7, the fourth card ends at column 8.
                _sheet.Range(row, col, row + 1, col + 1).Merge();
                
                var valueCell = _sheet.Cell(row, col);
                valueCell.Style.Font.SetBold(true)
                    .Font.SetFontSize(24)
                    .Font.SetFontColor(color)
                    .Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center)
                    .Alignment.SetVertical(XLAlignmentVerticalValues.Center)
                    .Border.SetOutsideBorder(XLBorderStyleValues.Thin)
                    .Border.SetOutsideBorderColor(ColorScheme.Border);
                
                // Label (11pt)
                _sheet.Cell(row + 2, col).Value = label;
                _sheet.Range(row + 2, col, row + 2, col + 1).Merge();
                
                var labelCell = _sheet.Cell(row + 2, col);
                labelCell.Style.Font.SetBold(true)
                    .Font.SetFontSize(11)
                    .Font.SetFontColor(ColorScheme.TextPrimary)
                    .Fill.SetBackgroundColor(ColorScheme.Background)
                    .Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center)
                    .Border.SetOutsideBorder(XLBorderStyleValues.Thin)
                    .Border.SetOutsideBorderColor(ColorScheme.Border);
                
                col += 2;
            }

            // Set row heights
            _sheet.Row(row).Height = 35;
            // Rows 4–5 hold the 24pt numbers, and row 6 holds the labels.
            _sheet.Row(row + 1).Height = 35;
            _sheet.Row(row + 2).Height = 25;
        }

        /// <summary>
        /// Builds category statistics table with data bars.
        /// </summary>
        private void BuildCategoryStatistics()
        {
            // Starting at row 8 leaves row 7 as a gap below the card labels on row 6.
            int startRow = 8;
            int startCol = 1;

            // Header
            _sheet.Cell(startRow, startCol).Value = "СТАТИСТИКА ПО КАТЕГОРИЯМ";
            _sheet.Range(startRow, startCol, startRow, startCol + 3).Merge();
            
            var headerCell = _sheet.Cell(startRow, startCol);
            ExcelStyleHelper.ApplySubHeaderStyle(headerCell);
            headerCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
            ExcelStyleHelper.ApplyTableBorders(_sheet.Range(startRow, startCol, startRow, startCol + 3));
            _sheet.Row(startRow).Height = 25;

            // Group by category, sorted by count descending
            var categoryStats = _results
                .Where(r => !string.IsNullOrEmpty(r.Family.CategoryName))
                .GroupBy(r => r.Family.CategoryName)
                .Select(g => new { Category = g.Key!, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ToList();

            // Results whose category name is null or empty are left out of this table. Groups are
            // sorted by count, largest first; equal counts keep the order in which their category
            // first appears. Data rows start at row 9: with categories A(5) and B(3), A goes on
            // row 9 and B on row 10, and row ends at 11.
            int row = startRow + 1;
            foreach (var stat in categoryStats)
            {
                // Category name
                var categoryCell = _sheet.Cell(row, startCol);
                categoryCell.Value = stat.Category;
                ExcelStyleHelper.ApplyCellStyle(categoryCell);
                categoryCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                categoryCell.Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin);
                categoryCell.Style.Border.SetOutsideBorderColor(ColorScheme.Border);
                
                // Count
                var countCell = _sheet.Cell(row, startCol + 1);
                countCell.Value = stat.Count;
                ExcelStyleHelper.ApplyNumericCellStyle(countCell);
                countCell.Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin);
                countCell.Style.Border.SetOutsideBorderColor(ColorScheme.Border);
                
                // Merge columns 3-4
                var mergeRange = _sheet.Range(row, startCol + 2, row, startCol + 3);
                // Columns 3–4 are merged into one bordered empty cell per row, so each table row
                // spans the same four columns as its header.
                mergeRange.Merge();
                mergeRange.Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin);
                mergeRange.Style.Border.SetOutsideBorderColor(ColorScheme.Border);
                
                row++;
            }

            // Add Data Bar: one over all counts, so that the bars compare categories
            if (categoryStats.Count > 0)
            {
                // The range covers the count cells in column 2 from row 9 to the last written row
                // (row - 1). The Count > 0 check matters because with no categories row - 1 would
                // be 8, and the range would reach back onto the header row.
                var dataBarRange = _sheet.Range(startRow + 1, startCol + 1, row - 1, startCol + 1);
                // LowestValue and HighestValue scale the bars between the smallest and largest
                // counts present.
                dataBarRange.AddConditionalFormat()
                    .DataBar(ColorScheme.Primary, false)
                    .LowestValue()
                    .HighestValue();
            }

            // Set column widths
            _sheet.Column(startCol).Width = 30;
            // These widths apply to whole columns, so they also size the part of the title and the
            // first two cards that sit in columns 1–4.
            _sheet.Column(startCol + 1).Width = 10;
            _sheet.Column(startCol + 2).Width = 15;
            _sheet.Column(startCol + 3).Width = 5;
        }

        /// <summary>
        /// Builds top 5 violations table.
        /// </summary>
        private void BuildTopViolations()
        {
            int startRow = 8;
            // Column 5 begins right after the category table's four columns, on the same header
            // row 8.
            int startCol = 5;

            // Header
            _sheet.Cell(startRow, startCol).Value = "ТОП-5 НАРУШЕНИЙ";
            _sheet.Range(startRow, startCol, startRow, startCol + 3).Merge();
            
            var headerCell = _sheet.Cell(startRow, startCol);
            ExcelStyleHelper.ApplySubHeaderStyle(headerCell);
            headerCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
            ExcelStyleHelper.ApplyTableBorders(_sheet.Range(startRow, startCol, startRow, startCol + 3));
            _sheet.Row(startRow).Height = 25;

            // Group violations by rule, sorted by count descending
            var topViolations = _results
                .SelectMany(r => r.Violations)
                .GroupBy(v => new { v.RuleId, v.RuleName })
                .Select(g => new { g.Key.RuleId, g.Key.RuleName, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .Take(5)
                .ToList();

            // Violations from all results are grouped by the pair of RuleId and RuleName, so one
            // id seen with two different names gives two entries. Only the five largest groups are
            // kept.
            int row = startRow + 1;
            int rank = 1;
            
            // When there are no violations at all, a single merged message row takes the place of
            // the list.
            if (topViolations.Count == 0)
            {
                // Show message when no violations
                _sheet.Cell(row, startCol).Value = "Нарушений не обнаружено";
                _sheet.Range(row, startCol, row, startCol + 3).Merge();
                
                _sheet.Cell(row, startCol)
                    .Style.Font.SetFontSize(10)
                    .Font.SetFontColor(ColorScheme.Success)
                    .Font.SetItalic(true)
                    .Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center)
                    .Border.SetOutsideBorder(XLBorderStyleValues.Thin)
                    .Border.SetOutsideBorderColor(ColorScheme.Border);
            }
            else
            {
                foreach (var violation in topViolations)
                {
                    // Merge across all 4 columns
                    var displayText = $"{rank}. {violation.RuleId} — {violation.RuleName} ({violation.Count})";
                    // Each line shows rank, id, name and count. For example, rank 1 for rule R01
                    // found 12 times reads "1. R01 — Name (12)".
                    _sheet.Cell(row, startCol).Value = displayText;
                    _sheet.Range(row, startCol, row, startCol + 3).Merge();
                    
                    var cell = _sheet.Cell(row, startCol);
                    ExcelStyleHelper.ApplyCellStyle(cell);
                    cell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    cell.Style.Border.SetOutsideBorder(XLBorderStyleValues.Thin);
                    cell.Style.Border.SetOutsideBorderColor(ColorScheme.Border);
                    
                    row++;
                    rank++;
                }
            }

            // Set column width
            _sheet.Column(startCol).Width = 50;
        }

        /// <summary>
        /// Sets sheet-wide formatting before the cells are styled (it applies to every existing cell).
        /// </summary>
        private void FormatSheet()
        {
            // Set default font
            _sheet.Style.Font.SetFontName("Segoe UI");
            // Size 10 is the sheet default, and the title, cards and labels set their own sizes on
            // top of it. The two header rows are then frozen so the title and date stay visible
            // while scrolling.
            _sheet.Style.Font.SetFontSize(10);
            
            // Freeze header rows
            _sheet.SheetView.FreezeRows(2);
        }
    }
}
