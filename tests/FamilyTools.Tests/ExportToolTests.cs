/*
 * Exercises the size-table export, which the tests expect to write each table as a
 * semicolon-separated CSV named after the table, by letting a WinForms timer press buttons in the
 * open save dialog. Each test wraps Run in a using block around AnswerDialogs, so the timer is
 * disposed once the tool returns. TwoTables feeds two tables. The tests cover success, cancelling,
 * a folder where nothing can be written, and a family with no tables.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FamilyTools.Core.Models;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace FamilyTools.Tests
{
    /// <summary>Экспорт таблиц выбора через настоящий SaveFileDialog: таймер WinForms отвечает диалогу.</summary>
    public class ExportToolTests : FamilyFixture
    {
        private const string Export = "Экспорт таблиц выбора";

        private const string TwoTables = """
            { "sizeTables": {
                "Размеры": { "columns": [ { "name": "DN" }, { "name": "L", "unitType": "UT_Length", "displayUnitType": "DUT_MILLIMETERS" } ],
                             "rows": [ [ "15", "100" ], [ "20", "120" ] ] },
                "Массы": { "columns": [ { "name": "DN" }, { "name": "M", "unitType": "UT_Number" } ], "rows": [ [ "15", "1.5" ] ] } } }
            """;

        /// <summary>
        /// Flattens a control tree depth first, with each parent before its children, so the
        /// file-name box is found however deeply the dialog nests it.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Controls(Control control)
            => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        /// <summary>Таймер ждёт диалог; saveInto — сохранить в эту папку (имя файла из диалога), null — отменить.</summary>
        private static Timer AnswerDialogs(string? saveInto)
        {
            // The tick has to fire while Run is blocked in the dialog's modal loop on the same
            // thread. The WinForms timer does this because it is driven by that message loop.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (_, _) =>
            {
                // Only forms with an AcceptButton are answered. The list is copied with ToArray
                // because clicking a button closes the form, which changes Application.OpenForms
                // while the loop is still running.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.AcceptButton != null).ToArray())
                {
                    if (saveInto == null)
                    {
                        form.CancelButton.PerformClick();
                        continue;
                    }
                    // The file-name field is the first editable ComboBox (DropDown style), and its
                    // text is the proposed name. Prefixing the folder turns Размеры.csv into
                    // <saveInto>/Размеры.csv before Accept is pressed.
                    var fileName = Controls(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                    fileName.Text = Path.Combine(saveInto, fileName.Text);
                    form.AcceptButton.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ExportSizeTables_WritesOneSemicolonCsvPerTable()
        {
            var document = Open(TwoTables);

            ToolResult result;
            using (AnswerDialogs(Folder))
                result = Run(document, Export);

            Assert.Equal(ToolResultStatus.Success, result.Status);
            // Details list the tables in JSON order. The header row appends each column's unit
            // type and display unit after #. L with UT_Length and DUT_MILLIMETERS becomes
            // L#LENGTH#MILLIMETERS, while M has only UT_Number and ends with an empty unit:
            // M#NUMBER#.
            Assert.Equal(new[] { "Размеры", "Массы" }, result.Details);
            Assert.Equal(new[] { "DN;L#LENGTH#MILLIMETERS", "15;100", "20;120" }, File.ReadAllLines(Path.Combine(Folder, "Размеры.csv")));
            Assert.Equal(new[] { "DN;M#NUMBER#", "15;1.5" }, File.ReadAllLines(Path.Combine(Folder, "Массы.csv")));
        }

        [Fact]
        public void ExportSizeTables_CancelStops()
        {
            var document = Open(TwoTables);

            ToolResult result;
            using (AnswerDialogs(null))
                result = Run(document, Export);

            Assert.Equal(ToolResultStatus.NoChanges, result.Status);
            Assert.Equal("Экспорт отменён", result.Message);
            // After cancelling, Folder holds no CSV, so no table is written before a path is
            // chosen.
            Assert.Empty(Directory.GetFiles(Folder, "*.csv"));
        }

        [Fact]
        public void ExportSizeTables_WriteFailureIsReported()
        {
            var document = Open(TwoTables);

            ToolResult result;
            using (AnswerDialogs("/proc")) // в /proc файл не создать даже root
                result = Run(document, Export);

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            // The message names the first table's path, so the failure is reported at that first
            // write, and the underlying error text follows the last colon.
            Assert.StartsWith("Ошибка: Не удалось сохранить /proc/Размеры.csv: ", result.Message);
        }

        [Fact]
        public void ExportSizeTables_WithoutTables_NoChanges()
        {
            var result = Run(Open("{}"), Export);

            Assert.Equal(ToolResultStatus.NoChanges, result.Status);
            Assert.Equal("В семействе нет таблиц выбора типоразмеров", result.Message);
        }
    }
}
