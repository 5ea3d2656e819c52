using System;
using System.Collections.Generic;
using System.Linq;
using FamiliesInfo.Core.Models;
using ClosedXML.Excel;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Excel report exporter using ClosedXML library.
    /// Generates Dashboard, Violations, and detailed analysis per category.
    /// </summary>
    public class ExcelReportExporter : IReportExporter
    {
        /// <summary>
        /// Export validation results to Excel file.
        /// </summary>
        public void Export(IEnumerable<ValidationResult> results, string outputPath)
        {
            if (results == null)
                throw new ArgumentNullException(nameof(results));
            
            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("Output path cannot be empty", nameof(outputPath));

            // The input is copied once so the dashboard, the violations sheet and the category
            // sheets all read the same snapshot instead of enumerating a lazy sequence three
            // times.
            var resultsList = new List<ValidationResult>(results);

            // Sheets appear in the order they are added: dashboard, violations, then one sheet per
            // category. The workbook is disposed after SaveAs, including when a builder throws.
            using (var workbook = new XLWorkbook())
            {
                // Create Dashboard sheet
                CreateDashboardSheet(workbook, resultsList);
                
                // Create Violations sheet
                var violationsSheet = workbook.Worksheets.Add("Ошибки и предупреждения");
                var violationsBuilder = new ViolationsSheetBuilder();
                violationsBuilder.Build(violationsSheet, resultsList);
                
                // Create per-category analysis sheets
                CreateAnalysisSheets(workbook, resultsList);
                
                // Save workbook
                workbook.SaveAs(outputPath);
            }
        }

        /// <summary>
        /// Creates the Dashboard sheet using DashboardBuilder.
        /// </summary>
        private void CreateDashboardSheet(XLWorkbook workbook, List<ValidationResult> results)
        {
            var dashboardSheet = workbook.Worksheets.Add("Сводка");
            var dashboardBuilder = new DashboardBuilder(dashboardSheet, results);
            dashboardBuilder.Build();
        }

        /// <summary>
        /// Creates analysis sheets for each family category.
        /// </summary>
        private void CreateAnalysisSheets(XLWorkbook workbook, List<ValidationResult> results)
        {
            // Group results by category
            var resultsByCategory = results
                .Where(r => r.Family != null)
                .GroupBy(r => new { r.Family!.Category, CategoryName = r.Family.CategoryName ?? "Не определена" })
                .OrderBy(g => g.Key.CategoryName);

            // Results without a Family are dropped. A null category name falls back to "Не
            // определена", and groups are sorted by that name, which sets the order of the
            // category sheets. One builder serves every category because it holds only a constant.
            var parameterMatrixBuilder = new ParameterMatrixBuilder();

            // Create sheet for each category
            foreach (var group in resultsByCategory)
            {
                var categoryName = group.Key.CategoryName;
                var families = group.Select(r => r.Family!).ToList();

                // Use ParameterMatrixBuilder for per-category analysis sheets
                parameterMatrixBuilder.BuildSheet(workbook, categoryName, families);
            }
        }
    }
}
