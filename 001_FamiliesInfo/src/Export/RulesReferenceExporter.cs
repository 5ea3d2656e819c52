/*
 * Builds a reference workbook of validation rules taken from RulesReferenceService and saves it to
 * the given path. The first sheet lists all rules, and one further sheet is added per division
 * code in a fixed list, each laid out by CreateRulesSheet. The workbook is created and disposed
 * inside Export, so nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;

namespace FamiliesInfo.Export
{
    /// <summary>
    /// Экспортирует все правила валидации в Excel для справки
    /// </summary>
    public class RulesReferenceExporter
    {
        /// <summary>
        /// Экспортирует все правила в Excel файл
        /// </summary>
        /// <param name="outputPath">Путь к файлу</param>
        public void Export(string outputPath)
        {
            // A blank path is rejected before any workbook is created.
            if (string.IsNullOrWhiteSpace(outputPath))
                throw new ArgumentException("Output path cannot be empty", nameof(outputPath));

            using (var workbook = new XLWorkbook())
            {
                // Лист 1: Все правила
                CreateRulesSheet(workbook, "Все правила", RulesReferenceService.GetAllRules());

                // Листы по дисциплинам
                var divisions = new[] { "ОВ", "ВК", "ЭЛ", "СС" };
                // A sheet is added for every division, even one with no rules, in which case it
                // holds only the header row.
                foreach (var division in divisions)
                {
                    var rules = RulesReferenceService.GetRulesByDivision(division);
                    CreateRulesSheet(workbook, division, rules);
                }

                // Nothing reaches disk until every sheet is built, so an exception earlier in
                // Export writes no file.
                workbook.SaveAs(outputPath);
            }
        }

        /// <summary>
        /// Создает лист с правилами
        /// </summary>
        private void CreateRulesSheet(XLWorkbook workbook, string sheetName, 
            List<RuleDefinition> rules)
        {
            var sheet = workbook.Worksheets.Add(sheetName);

            // Заголовки
            var headers = new[] { "Код", "Категория", "Параметр", "Описание" };
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = sheet.Cell(1, i + 1);
                cell.Value = headers[i];
                ExcelStyleHelper.ApplyHeaderStyle(cell);
            }
            
            // Закрепляем заголовок
            sheet.SheetView.FreezeRows(1);

            // Данные
            int currentRow = 2;
            // One row per rule from row 2; a null ParameterName is shown as a dash.
            foreach (var rule in rules)
            {
                sheet.Cell(currentRow, 1).Value = rule.RuleId;
                sheet.Cell(currentRow, 2).Value = rule.Category;
                sheet.Cell(currentRow, 3).Value = rule.ParameterName ?? "—";
                sheet.Cell(currentRow, 4).Value = rule.Description;

                currentRow++;
            }

            // Применяем современное оформление
            ExcelStyleHelper.ApplyAlternatingRows(sheet, 2, currentRow - 1);
            
            // Borders are applied only when there is at least one rule. With none, the striping
            // call above also does nothing, because its range is rows 2..1.
            if (rules.Count > 0)
            {
                var dataRange = sheet.Range(1, 1, currentRow - 1, headers.Length);
                ExcelStyleHelper.ApplyTableBorders(dataRange);
            }

            // Автоподбор ширины
            ExcelStyleHelper.AutoFitColumns(sheet, 8, 60);
        }
    }
}
