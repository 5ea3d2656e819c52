/*
 * Loads the regulation workbook, the naming directory workbook and the shared parameter text file
 * through their services. It checks what each service reports and how the loaded data changes the
 * rule ids found when a family is validated. Workbook writes the Excel files for the first two
 * with ClosedXML, and NotAWorkbook supplies a text file with an .xlsx name for the unreadable
 * cases. Each service comes from the fixture's container, so the validation that follows sees what
 * was loaded.
 */
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using FamiliesInfo.Core.Models;
using FamiliesInfo.Core.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Регламент, справочник наименований и ФОП, загруженные их сервисами, и их действие на проверку.</summary>
    public class ServiceFilesTests : FamilyFixture
    {
        /// <summary>
        /// Writes row 0 of each array to Excel row 1 and element 0 to column A; rows may differ in
        /// length. Returns the saved path inside Folder.
        /// </summary>
        private string Workbook(string name, params (string Sheet, string[][] Rows)[] sheets)
        {
            var path = Path.Combine(Folder, name);
            using var workbook = new XLWorkbook();
            foreach (var (sheet, rows) in sheets)
            {
                var worksheet = workbook.Worksheets.Add(sheet);
                for (var r = 0; r < rows.Length; r++)
                    for (var c = 0; c < rows[r].Length; c++)
                        worksheet.Cell(r + 1, c + 1).Value = rows[r][c];
            }
            workbook.SaveAs(path);
            return path;
        }

        /// <summary>
        /// Plain text saved under an .xlsx name, so the file exists but cannot be opened as a
        /// workbook.
        /// </summary>
        private string NotAWorkbook()
        {
            var path = Path.Combine(Folder, "Повреждён.xlsx");
            File.WriteAllText(path, "не книга Excel");
            return path;
        }

        [Fact]
        public void Regulation_LoadedSheetsDriveRequiredParameters()
        {
            var regulation = (RegulationService)Services.GetRequiredService<IRegulationService>();
            // Meta and FileLimits are key/value sheets. Parameters holds division, name, required
            // flag, default and description on each row. The Connectors data row has a third cell
            // beyond its two headers, which is read as the system classification.
            var path = Workbook("Регламент.xlsx",
                ("Meta", new[] { new[] { "Ключ", "Значение" }, new[] { "Версия", "2.1" }, new[] { "Описание", "Регламент ОВ" } }),
                ("Parameters", new[]
                {
                    new[] { "Раздел", "Параметр", "Обязательный", "По умолчанию", "Описание" },
                    new[] { "", "GP_Наименование", "да", "-", "" },
                    new[] { "", "GP_Артикул", "да", "", "" },
                    new[] { "", "GP_Примечание", "нет", "", "" },
                    new[] { "ОВ", "GP_Расход воздуха", "да", "", "" }
                }),
                ("Connectors", new[] { new[] { "Раздел", "Категория" }, new[] { "ОВ", "Air", "Supply Air" } }),
                ("DetailTypes", new[] { new[] { "Раздел", "Категория", "Тип" }, new[] { "ВК", "Арматура", "Вставляется" } }),
                ("FileLimits", new[] { new[] { "Ключ", "Значение" }, new[] { "MaxFileSize", "8" }, new[] { "MinRevitVersion", "2021" } }));

            var config = regulation.Load(path);
            // With the workbook loaded, clearing GP_Наименование is expected to give P02 and P04.
            // The P02 description names GP_Артикул, which the sheet marks as required.
            var result = Validate(Families.AirTerminal().SetValue("GP_Наименование", null));

            Assert.True(regulation.IsLoaded);
            // RegulationInfo begins with the version from Meta. Only that prefix is checked; the
            // text after "от " is not.
            Assert.StartsWith("Регламент v2.1 от ", regulation.RegulationInfo);
            Assert.Equal("Регламент ОВ", config.Description);
            Assert.Equal(MepDivision.HVAC, config.Parameters.Last().Division);
            // The data row's second and third cells become Category and SystemClassification.
            Assert.Equal(("Air", "Supply Air"), (config.Connectors.Single().Category, config.Connectors.Single().SystemClassification));
            Assert.Equal("Вставляется", config.DetailTypes.Single().DetailType);
            Assert.Equal((8.0, 2021), (config.Limits.MaxFileSizeMB, config.Limits.MinRevitVersion));
            Assert.Equal(new[] { "P02", "P04" }, Ids(result));
            Assert.Equal("Отсутствует обязательный параметр 'GP_Артикул'", result.Violations.Single(v => v.RuleId == "P02").Description);
        }

        [Fact]
        public void Regulation_MissingOrUnreadableFileKeepsDefaults_UnreadableLogged()
        {
            var regulation = (RegulationService)Services.GetRequiredService<IRegulationService>();

            // A missing file and an unreadable one both return the defaults instead of throwing:
            // version "1.0" and seven parameters. IsLoaded stays false.
            var missing = regulation.Load(Path.Combine(Folder, "Нет.xlsx"));
            var unreadable = regulation.Load(NotAWorkbook());

            Assert.False(regulation.IsLoaded);
            Assert.Equal("Регламент по умолчанию", regulation.RegulationInfo);
            Assert.Equal("1.0", unreadable.Version);
            Assert.Equal(7, missing.Parameters.Count);
            // The most recent log entry must be ERROR, written for the unreadable workbook loaded
            // last.
            Assert.Equal("ERROR", ((LogService)Services.GetRequiredService<ILogService>()).GetRecentLogs(1).Single().Level);
        }

        [Fact]
        public void Naming_LoadedDirectoryChecksFileNameCategory()
        {
            var naming = (NamingService)Services.GetRequiredService<INamingService>();
            // Each Категории row gives a prefix and a semicolon-separated list of types, which may
            // be empty. Изготовители lists one name per row.
            var path = Workbook("Справочник.xlsx",
                ("Категории", new[] { new[] { "Категория", "Типы" }, new[] { "Р1_ОБР", "Насос; Вентилятор" }, new[] { "Р1_АРТ", "" } }),
                ("Изготовители", new[] { new[] { "Изготовитель" }, new[] { "Вентс" }, new[] { "Арктос" } }));

            var loaded = naming.Load(path);
            // The default family's name is outside the directory and gets NM03. The "Р1_ОБР" name
            // with the mechanical-equipment category, which the directory lists, does not.
            var outside = Validate(Families.AirTerminal());
            var inside = Validate("Р1_ОБР_Решетка вентиляционная_Арктос_2024.rfa", Families.AirTerminal().Set("category", "OST_MechanicalEquipment"));

            Assert.True(loaded);
            Assert.Equal("Справочник: 2 категорий, 2 изготовителей", naming.NamingInfo);
            // "Насос; Вентилятор" is split at ';' and the spaces around each type are removed.
            Assert.Equal(new[] { "Насос", "Вентилятор" }, naming.GetConfig().Categories[0].AllowedTypes);
            // The manufacturer check ignores case: "вентс" matches "Вентс".
            Assert.True(naming.IsManufacturerAllowed("вентс"));
            Assert.Contains("NM03", Ids(outside));
            Assert.DoesNotContain("NM03", Ids(inside));
        }

        [Fact]
        public void Naming_MissingOrUnreadableFileIsNotLoaded()
        {
            var naming = (NamingService)Services.GetRequiredService<INamingService>();

            Assert.False(naming.Load(Path.Combine(Folder, "Нет.xlsx")));
            Assert.False(naming.Load(NotAWorkbook()));
            Assert.Equal("Справочник не загружен", naming.NamingInfo);
            // With no directory loaded, NM03 is not reported at all.
            Assert.DoesNotContain("NM03", Ids(Validate(Families.AirTerminal())));
        }

        [Fact]
        public void SharedParameters_LoadedFopDrivesThirdPartyAndRequiredChecks()
        {
            var fop = (SharedParameterService)Services.GetRequiredService<ISharedParameterService>();
            var path = Path.Combine(Folder, "ФОП.txt");
            // A shared parameter file in Revit's tab-separated layout, with META, GROUP and PARAM
            // sections. The last PARAM has a GUID that cannot be parsed and is expected to be
            // skipped, so three parameters remain.
            File.WriteAllLines(path, new[]
            {
                "# This is a Revit shared parameter file.",
                "*META\tVERSION\tMINVERSION",
                "META\t2\t1",
                "*GROUP\tID\tNAME",
                "GROUP\t1\t01 Общие",
                "GROUP\t2\t02.00 Общие инженерные",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE",
                "PARAM\t0b3c9f4e-1d2a-4b5c-8e6f-000000000001\tНаименование\tTEXT\t\t1\t1\t\t1\t0",
                "PARAM\t0b3c9f4e-1d2a-4b5c-8e6f-000000000002\tGP_Обозначение\tTEXT\t\t2\t1\tШифр\t1\t0",
                "PARAM\t0b3c9f4e-1d2a-4b5c-8e6f-000000000003\tGP_Единица измерения\tTEXT\t\t2\t1\t\t1\t0",
                "PARAM\tне-guid\tGP_Битый\tTEXT\t\t2\t1\t\t1\t0"
            });

            var loaded = fop.Load(path);
            // GP_Обозначение is set to a blank-only value; with the file loaded this gives P01 and
            // P05.
            var result = Validate(Families.AirTerminal().SetValue("GP_Обозначение", " "));

            Assert.True(loaded);
            Assert.Equal("ФОП Р1: 3 параметров", fop.FopInfo);
            // GetByGroup matches the group by its name and keeps the order of the file.
            Assert.Equal(new[] { "GP_Обозначение", "GP_Единица измерения" }, fop.GetByGroup("02.00 Общие инженерные").Select(p => p.Name));
            // FindByName ignores case and returns the DESCRIPTION column of the parameter.
            Assert.Equal("Шифр", fop.FindByName("gp_обозначение")!.Description);
            Assert.Equal(new[] { "P01", "P05" }, Ids(result));
            // P01's details start with a list of parameter names; only the beginning of that list
            // is checked.
            Assert.StartsWith("Параметры: GP_Код изделия, GP_Завод-изготовитель, GP_Завод изготовитель,", result.Violations.Single(v => v.RuleId == "P01").Details);
        }

        [Fact]
        public void SharedParameters_MissingFileIsNotLoaded()
        {
            var fop = Services.GetRequiredService<ISharedParameterService>();

            Assert.False(fop.Load(Path.Combine(Folder, "Нет.txt")));
            // An empty path also returns false instead of throwing.
            Assert.False(fop.Load(""));
            Assert.False(fop.IsLoaded);
            Assert.Equal(0, fop.ParameterCount);
        }
    }
}
