/*
 * Checks the Excel output of IReportExporter and RulesReferenceExporter by reopening the written
 * files with ClosedXML. The report test mixes a valid family, a family with violations in a second
 * category, and an unreadable file. It then checks sheet order, summary counts and fonts, the
 * layout of the issues sheet, and the per-category columns. The reference test checks the
 * all-rules sheet against RulesReferenceService and the division sheets.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Services;
using FamiliesInfo.Export;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Отчёт Excel по результатам проверки и справочник правил.</summary>
    public class ReportTests : FamilyFixture
    {
        [Fact]
        public void ExcelReport_WritesSummaryViolationsAndCategorySheets()
        {
            var broken = Path.Combine(Folder, "Сломанное.rfa");
            File.WriteAllText(broken, "не семейство");
            var validation = Services.GetRequiredService<IValidationService>();
            // Three results: one passing, one failing after its category and domain are changed
            // and View3D is removed, and one Error from a text file. Each outcome therefore
            // appears exactly once.
            var results = new[]
            {
                Validate(Families.AirTerminal()),
                Validate("Р1_ОБР_Фанкойл_Вентс_2024.rfa", Families.AirTerminal().Set("category", "OST_MechanicalEquipment").Set("categoryName", "Оборудование").RemoveElements("View3D").SetDomain("DomainPiping")),
                validation.Validate(broken)
            };
            var output = Path.Combine(Folder, "Отчет.xlsx");

            Services.GetRequiredService<IReportExporter>().Export(results, output);

            using var workbook = new XLWorkbook(output);
            // The summary and issues sheets come first, then one sheet per category. The broken
            // file has no category and lands on "Не определена".
            Assert.Equal(new[] { "Сводка", "Ошибки и предупреждения", "Воздухораспределители", "Не определена", "Оборудование" },
                workbook.Worksheets.Select(s => s.Name));
            var summary = workbook.Worksheet("Сводка");
            // A4 holds the total of three results, and C4, E4 and G4 hold one each, matching one
            // result per outcome.
            Assert.Equal(new[] { 3.0, 1.0, 1.0, 1.0 }, new[] { "A4", "C4", "E4", "G4" }.Select(c => summary.Cell(c).GetDouble()));
            Assert.Equal(new[] { 16.0, 24.0 }, new[] { "A1", "A4" }.Select(c => summary.Cell(c).Style.Font.FontSize));
            // Exactly one conditional format is expected, covering only B9:B10.
            Assert.Equal("B9:B10", summary.ConditionalFormats.Single().Ranges.Single().RangeAddress.ToString());
            var issues = workbook.Worksheet("Ошибки и предупреждения");
            // Issues are grouped under a header row for each failing file that starts with "▼ ".
            // The fan-coil family is the only one with violations, so its block comes first.
            Assert.StartsWith("▼ Р1_ОБР_Фанкойл_Вентс_2024.rfa (", issues.Cell("A1").GetString());
            Assert.Contains(issues.Column(1).CellsUsed(), c => c.GetString() == "GE01");
            // The closing row counts two files without violations, so the Error result is counted
            // among them.
            Assert.Equal("✓ OK (2 семейств без нарушений)", issues.LastRowUsed().Cell(1).GetString());
            var terminals = workbook.Worksheet("Воздухораспределители");
            Assert.Equal("Р1_ВЗР_Решетка вентиляционная_Арктос_2024", terminals.Cell("A2").GetString());
            var headers = terminals.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
            // Columns are located by header text, so the checks do not depend on column order;
            // IndexOf is zero-based, hence the +1.
            Assert.Equal("1", terminals.Cell(2, headers.IndexOf("Кол-во коннекторов") + 1).GetString());
            Assert.Equal("Приточный воздух", terminals.Cell(2, headers.IndexOf("Коннектор 1: Классификация") + 1).GetString());
            Assert.Equal("Решетка вентиляционная", terminals.Cell(2, headers.IndexOf("GP_Наименование") + 1).GetString());
            var equipment = workbook.Worksheet("Оборудование");
            var equipmentHeaders = equipment.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
            // Connector columns are numbered per connector and carry the domain that was set on
            // the family.
            Assert.Equal("DomainPiping", equipment.Cell(2, equipmentHeaders.IndexOf("Коннектор 1: Domain") + 1).GetString());
        }

        [Fact]
        public void ExcelReport_EmptyPathRefused()
        {
            var exporter = Services.GetRequiredService<IReportExporter>();

            // A path of only whitespace is refused with ArgumentException, even when there are no
            // results.
            Assert.Throws<ArgumentException>(() => exporter.Export(Array.Empty<Core.Models.ValidationResult>(), " "));
        }

        [Fact]
        public void RulesReference_AllRulesAndDivisionSheets()
        {
            var output = Path.Combine(Folder, "Справочник.xlsx");

            new RulesReferenceExporter().Export(output);

            using var workbook = new XLWorkbook(output);
            Assert.Equal(new[] { "Все правила", "ОВ", "ВК", "ЭЛ", "СС" }, workbook.Worksheets.Select(s => s.Name));
            var all = workbook.Worksheet("Все правила");
            Assert.Equal(new[] { "Код", "Категория", "Параметр", "Описание" }, all.Row(1).CellsUsed().Select(c => c.GetString()));
            // The sheet holds one header row plus one row for each rule returned by GetAllRules.
            Assert.Equal(RulesReferenceService.GetAllRules().Count + 1, all.LastRowUsed().RowNumber());
            Assert.Equal(new[] { "G02", "Общие", "FileSizeMB", "Размер файла не более 5 МБ" }, all.Row(2).Cells(1, 4).Select(c => c.GetString()));
            var lowCurrentCodes = workbook.Worksheet("СС").Column(1).CellsUsed().Select(c => c.GetString()).ToList();
            Assert.Contains("S07", lowCurrentCodes);
            // The "СС" sheet lists S07 but not S06, so each division sheet holds only some of the
            // rules.
            Assert.DoesNotContain("S06", lowCurrentCodes);
        }
    }
}
