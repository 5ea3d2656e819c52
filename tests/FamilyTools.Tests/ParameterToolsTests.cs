/*
 * Tests the parameter tools: adding GP_ parameters from the shared parameter file, removing ADSK_
 * parameters, clearing URL in every type, and listing shared parameters. WriteSharedParameterFile
 * writes a tab-separated shared parameter file into Folder and points the Application at it, and
 * it must be called before Run. Without that file the add tool fails. Each tool is checked for its
 * status, message, details and the state it leaves in FamilyManager.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using FamilyTools.Core.Models;
using Xunit;

namespace FamilyTools.Tests
{
    public class ParameterToolsTests : FamilyFixture
    {
        private const string AddGp = "Добавить GP-параметры";

        /// <summary>ФОП R1 в формате Revit: группа «02.00 Общие инженерные» с частью GP-параметров.</summary>
        private void WriteSharedParameterFile()
        {
            // The file has one group, id 1, with four GP_ parameters: two TEXT and two NUMBER. The
            // sixth PARAM column links each one to that group.
            var path = Path.Combine(Folder, "ФОП.txt");
            File.WriteAllLines(path, new[]
            {
                "# This is a Revit shared parameter file.",
                "*META\tVERSION\tMINVERSION",
                "META\t2\t1",
                "*GROUP\tID\tNAME",
                "GROUP\t1\t02.00 Общие инженерные",
                "*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE",
                "PARAM\t8a0ec6f5-7c6e-4c5e-9a1c-1f0a5a6b7c01\tGP_Единица измерения\tTEXT\t\t1\t1\t\t1\t0",
                "PARAM\t8a0ec6f5-7c6e-4c5e-9a1c-1f0a5a6b7c02\tGP_Наименование\tTEXT\t\t1\t1\t\t1\t0",
                "PARAM\t8a0ec6f5-7c6e-4c5e-9a1c-1f0a5a6b7c03\tGP_Количество\tNUMBER\t\t1\t1\t\t1\t0",
                "PARAM\t8a0ec6f5-7c6e-4c5e-9a1c-1f0a5a6b7c04\tGP_Масса\tNUMBER\t\t1\t1\t\t1\t0"
            });
            // The path is set on the fixture's shared Application, so it applies to every document
            // the test opens.
            Revit.SharedParametersFilename = path;
        }

        [Fact]
        public void AddGpParameters_AddsMissingWithGroupsAndFormulas_AndMovesWrongGroup()
        {
            WriteSharedParameterFile();
            // GP_Масса already exists as a shared parameter but in an unknown group, so it is
            // expected to be moved rather than created. The file's other three GP_ parameters are
            // missing and get created, for types Тип 1 and Тип 2.
            var document = Open("""
                { "parameters": [ { "name": "GP_Масса", "shared": true, "storageType": "Double", "group": "INVALID" } ],
                  "types": [ { "name": "Тип 1" }, { "name": "Тип 2" } ] }
                """);

            var result = Run(document, AddGp);

            Assert.Equal(ToolResultStatus.Success, result.Status);
            // The message lines are expected to be joined with the platform newline, so the
            // literal is converted to Environment.NewLine to match on any OS.
            Assert.Equal("Создано параметров: 3\r\nИзменена группа: 1".Replace("\r\n", System.Environment.NewLine), result.Message);
            // Created parameters come first, with their set values. Text values are quoted, as in
            // GP_Единица измерения = "шт.", numbers are bare, as in GP_Количество = 1, and
            // GP_Наименование has no value. Moved parameters follow with the [изм] prefix.
            Assert.Equal(new[] { "GP_Единица измерения = \"шт.\"", "GP_Количество = 1", "GP_Наименование", "[изм] GP_Масса" }, result.Details);
            var manager = document.FamilyManager;
            var unit = manager.get_Parameter("GP_Единица измерения");
            Assert.True(unit.IsShared);
            Assert.False(unit.IsInstance);
            Assert.Equal(BuiltInParameterGroup.PG_CONSTRUCTION, unit.Definition.ParameterGroup);
            Assert.False(unit.IsDeterminedByFormula); // формула задана и очищена
            var quantity = manager.get_Parameter("GP_Количество");
            Assert.True(quantity.IsInstance);
            Assert.False(quantity.IsDeterminedByFormula);
            // Both types, not only the current one, hold шт. and 1.0.
            Assert.All(manager.Types, type => Assert.Equal(("шт.", 1.0), (type.AsString(unit), type.AsDouble(quantity))));
            var mass = manager.get_Parameter("GP_Масса");
            Assert.Equal(BuiltInParameterGroup.PG_CONSTRUCTION, mass.Definition.ParameterGroup);
            Assert.True(mass.IsShared);
            // After the group move, no parameter named GP_Масса_NS is left behind.
            Assert.Null(manager.get_Parameter("GP_Масса_NS"));
        }

        [Fact]
        public void AddGpParameters_SecondRunReportsOnlyItsOwnChanges()
        {
            WriteSharedParameterFile();
            var document = Open("{}");
            // One MainViewModel serves all three runs. The assertions show that each ToolResult
            // reports only that run's changes and does not accumulate over the view model's
            // lifetime.
            var viewModel = new UI.ViewModels.MainViewModel(document);
            Run(viewModel, AddGp);
            // GP_Количество is removed outside the tool, in its own committed Transaction, which
            // leaves exactly one parameter for the second run to add.
            using (var transaction = new Transaction(document, "Удалить"))
            {
                transaction.Start();
                document.FamilyManager.RemoveParameter(document.FamilyManager.get_Parameter("GP_Количество"));
                transaction.Commit();
            }

            var second = Run(viewModel, AddGp);
            var third = Run(viewModel, AddGp);

            Assert.Equal(ToolResultStatus.Success, second.Status);
            Assert.Equal(new[] { "GP_Количество = 1" }, second.Details);
            Assert.Equal(ToolResultStatus.NoChanges, third.Status);
            Assert.Equal("Все GP-параметры уже существуют", third.Message);
        }

        [Fact]
        public void AddGpParameters_WithoutSharedParameterFile_Fails()
        {
            var document = Open("{}");

            var result = Run(document, AddGp);

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Equal("Не удалось открыть файл общих параметров", result.Message);
            // No parameter is created when the shared parameter file cannot be opened.
            Assert.Empty(document.FamilyManager.Parameters);
        }

        [Fact]
        public void AddGpParameters_FailureRollsBackEveryChange()
        {
            WriteSharedParameterFile();
            // GP_Масса — параметр семейства (не общий) в чужой группе: Revit не даёт заменить его по имени
            var document = Open("""
                { "parameters": [ { "name": "GP_Масса", "storageType": "Double", "group": "INVALID" } ] }
                """);

            var result = Run(document, AddGp);

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.StartsWith("Ошибка:", result.Message);
            // The replacement fails, and the test expects every change from the same run to be
            // undone, so only the original GP_Масса remains.
            Assert.Equal(new[] { "GP_Масса" }, document.FamilyManager.Parameters.Select(p => p.Definition.Name));
        }

        [Fact]
        public void RemoveAdskParameters_RemovesThemFromFamilyAndTypes()
        {
            var document = Open("""
                { "parameters": [
                    { "name": "ADSK_Наименование", "shared": true },
                    { "name": "ADSK_Масса", "shared": true, "storageType": "Double" },
                    { "name": "GP_Наименование", "shared": true } ],
                  "types": [ { "name": "По умолчанию", "values": { "ADSK_Наименование": "Клапан", "GP_Наименование": "Клапан" } } ] }
                """);

            // The parameter is fetched before removal so that the current type can be checked
            // against it afterwards.
            var removed = document.FamilyManager.get_Parameter("ADSK_Наименование");

            var result = Run(document, "Удалить ADSK-параметры");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            // Details follow the order of FamilyManager.Parameters, and the GP_ parameter is left
            // alone.
            Assert.Equal(new[] { "ADSK_Наименование", "ADSK_Масса" }, result.Details);
            Assert.Equal(new[] { "GP_Наименование" }, document.FamilyManager.Parameters.Select(p => p.Definition.Name));
            Assert.False(document.FamilyManager.CurrentType.HasValue(removed));
        }

        [Fact]
        public void RemoveAdskParameters_NoneFound_NoChanges()
        {
            var result = Run(Open("""{ "parameters": [ { "name": "GP_Наименование", "shared": true } ] }"""), "Удалить ADSK-параметры");

            Assert.Equal(ToolResultStatus.NoChanges, result.Status);
            Assert.Equal("ADSK-параметры не найдены", result.Message);
        }

        [Fact]
        public void ClearUrl_EmptiesEveryTypeAndRestoresCurrentType()
        {
            // URL is the built-in ALL_MODEL_URL and is read back through BuiltInParameter rather
            // than by name. The second type is current, so the final check shows it is restored.
            var document = Open("""
                { "parameters": [ { "name": "URL", "builtIn": "ALL_MODEL_URL" } ],
                  "types": [ { "name": "1 - DN15", "values": { "URL": "http://a" } },
                             { "name": "2 - DN20", "values": { "URL": "http://b" } } ],
                  "currentType": "2 - DN20" }
                """);

            var result = Run(document, "Очистить URL");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            // AffectedCount is the number of types cleared, here both of them.
            Assert.Equal(2, result.AffectedCount);
            var manager = document.FamilyManager;
            var url = manager.get_Parameter(BuiltInParameter.ALL_MODEL_URL);
            Assert.All(manager.Types, type => Assert.Equal(string.Empty, type.AsString(url)));
            // However the tool moves between the types, the current type must end as it was before
            // the run.
            Assert.Equal("2 - DN20", manager.CurrentType.Name);
        }

        [Fact]
        public void ClearUrl_WithoutUrlParameter_NoChanges()
        {
            var result = Run(Open("""{ "types": [ { "name": "По умолчанию" } ] }"""), "Очистить URL");

            Assert.Equal(ToolResultStatus.NoChanges, result.Status);
            Assert.Equal("Параметр URL не найден", result.Message);
        }

        [Fact]
        public void SharedParameters_ListsSharedNamesInDialog()
        {
            // Console output is captured because the list is also written there as the dialog
            // text.
            var output = new StringWriter();
            System.Console.SetOut(output);
            var document = Open("""
                { "parameters": [ { "name": "GP_Обозначение", "shared": true }, { "name": "Ширина" }, { "name": "GP_Масса", "shared": true } ] }
                """);

            var result = Run(document, "Общие параметры");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            // Only shared parameters are listed, sorted by name regardless of JSON order, numbered
            // with two digits and marked with ✦. Ширина is not shared and is left out.
            Assert.Equal(new[] { "01 ✦ GP_Масса", "02 ✦ GP_Обозначение" }, result.Details);
            Assert.Contains("01 ✦ GP_Масса" + System.Environment.NewLine + "02 ✦ GP_Обозначение", output.ToString());
        }
    }
}
