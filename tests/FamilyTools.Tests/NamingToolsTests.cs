/*
 * Tests the naming tools: making a default type, saving the family under a name built from its GP_
 * values and category, and renaming types by their DN value. Dialog choices are queued with Answer
 * before Run, one option number per line. Results are checked through the document's
 * FamilyManager, its PathName and the files in Folder.
 */
using System.IO;
using System.Linq;
using FamilyTools.Core.Models;
using Xunit;

namespace FamilyTools.Tests
{
    public class NamingToolsTests : FamilyFixture
    {
        private const string DefaultType = "Тип 'По умолчанию'";
        private const string RenameFamily = "Переименовать семейство";

        /// <summary>
        /// Only the first type carries a GP_Наименование value. No currentType is given, and the
        /// tests below show that the first type then acts as the current one.
        /// </summary>
        private const string TwoTypes = """
            { "parameters": [ { "name": "GP_Наименование", "shared": true } ],
              "types": [ { "name": "Тип 1", "values": { "GP_Наименование": "Насос" } }, { "name": "Тип 2" } ] }
            """;

        [Fact]
        public void DefaultType_FirstChoiceCreatesTypeWithCurrentValues()
        {
            var document = Open(TwoTypes);
            // Choice 1 appends a new type named По умолчанию that takes the current type's values,
            // so it gets Насос from Тип 1.
            Answer("1");

            var result = Run(document, DefaultType);

            Assert.Equal(ToolResultStatus.Success, result.Status);
            var manager = document.FamilyManager;
            Assert.Equal(new[] { "Тип 1", "Тип 2", "По умолчанию" }, manager.Types.Select(t => t.Name));
            Assert.Equal("Насос", manager.Types.Last().AsString(manager.get_Parameter("GP_Наименование")));
        }

        [Fact]
        public void DefaultType_SecondChoiceRenamesCurrentType()
        {
            var document = Open(TwoTypes);
            Answer("2");

            var result = Run(document, DefaultType);

            Assert.Equal("Тип переименован в 'По умолчанию'", result.Message);
            Assert.Equal(new[] { "По умолчанию", "Тип 2" }, document.FamilyManager.Types.Select(t => t.Name));
        }

        [Fact]
        public void DefaultType_NoChoiceCancels()
        {
            var document = Open(TwoTypes);
            // No lines at all means no choice can be read. The tool treats this as a cancel and
            // leaves both types.
            Answer();

            var result = Run(document, DefaultType);

            Assert.Equal(ToolResultStatus.NoChanges, result.Status);
            Assert.Equal("Операция отменена", result.Message);
            Assert.Equal(2, document.FamilyManager.Types.Size);
        }

        [Fact]
        public void DefaultType_ExistingNameFailsAndRollsBack()
        {
            // Choice 1 tries to create a type whose name already exists. The test expects Failed
            // and an unchanged type list, so whatever the tool did is rolled back.
            var document = Open("""{ "types": [ { "name": "По умолчанию" }, { "name": "Тип 2" } ], "currentType": "Тип 2" }""");
            Answer("1");

            var result = Run(document, DefaultType);

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Equal(new[] { "По умолчанию", "Тип 2" }, document.FamilyManager.Types.Select(t => t.Name));
        }

        /// <summary>
        /// The category and the three GP_ values make up the new file name. The slash in the
        /// designation value cannot appear in a file name and turns into a hyphen: 25/40 becomes
        /// 25-40.
        /// </summary>
        private const string Pump = """
            { "category": "OST_MechanicalEquipment", "categoryName": "Оборудование",
              "parameters": [ { "name": "GP_Наименование", "shared": true }, { "name": "GP_Завод изготовитель", "shared": true },
                              { "name": "GP_Обозначение", "shared": true } ],
              "types": [ { "name": "По умолчанию", "values": { "GP_Наименование": "Насос", "GP_Завод изготовитель": "Grundfos", "GP_Обозначение": "UPS 25/40" } } ] }
            """;

        /// <summary>
        /// Answer 1 removes the old file after saving under the new name, and answer 2 keeps it, as
        /// the oldFileKept column states.
        /// </summary>
        [Theory]
        [InlineData("1", false)]
        [InlineData("2", true)]
        public void RenameFamily_SavesUnderGpNameAndAsksAboutOldFile(string answer, bool oldFileKept)
        {
            var document = Open(Pump, "Насос.rfa");
            var oldPath = document.PathName;
            Answer(answer);

            var result = Run(document, RenameFamily);

            Assert.Equal(ToolResultStatus.Success, result.Status);
            var newPath = Path.Combine(Folder, "Р1_ОБР_Насос_Grundfos_UPS 25-40_V24.rfa");
            Assert.Equal(newPath, document.PathName);
            // The new file contains the family's JSON with the manufacturer value, so the
            // document's content was written to the new path.
            Assert.Contains("\"Grundfos\"", File.ReadAllText(newPath));
            Assert.Equal(oldFileKept, File.Exists(oldPath));
        }

        [Fact]
        public void RenameFamily_FolderNamedAsFamilyStaysTheFolder()
        {
            // The family sits in a folder with the same name as the old file. The new file must
            // still be saved inside that folder.
            Directory.CreateDirectory(Path.Combine(Folder, "Насос"));
            var document = Open(Pump, Path.Combine("Насос", "Насос.rfa"));
            Answer("2");

            var result = Run(document, RenameFamily);

            Assert.Equal(ToolResultStatus.Success, result.Status);
            Assert.Equal(Path.Combine(Folder, "Насос", "Р1_ОБР_Насос_Grundfos_UPS 25-40_V24.rfa"), document.PathName);
        }

        [Fact]
        public void RenameFamily_UnknownCategoryFails()
        {
            var document = Open("""{ "category": "OST_DuctTerminal", "categoryName": "Воздухораспределители" }""", "Решетка.rfa");

            var result = Run(document, RenameFamily);

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Equal("Отсутствует сокращение для категории:\nВоздухораспределители", result.Message);
            // Only Решетка.rfa remains in Folder, so nothing is saved when the category has no
            // abbreviation.
            Assert.Single(Directory.GetFiles(Folder));
        }

        [Fact]
        public void RenameTypesByDn_NumbersTypesInDnOrder()
        {
            // Ten DN values are given out of order and stored as doubles such as 50.0. Sorted
            // numerically they run 15, 20, 25, 32, 40, 50, 65, 80, 100, 125. So Т0 (50) becomes 06
            // - DN50 and Т2 (100) becomes 09 - DN100, with the number padded to two digits. A text
            // sort would have put 100 before 15.
            var types = string.Join(",", new[] { 50, 15, 100, 20, 25, 32, 40, 65, 80, 125 }
                .Select((dn, i) => $$"""{ "name": "Т{{i}}", "values": { "DN": "{{dn}}.0" } }"""));
            var document = Open($$"""{ "parameters": [ { "name": "DN", "storageType": "Double" } ], "types": [ {{types}} ], "currentType": "Т3" }""");

            var result = Run(document, "Переименовать типы по DN");

            Assert.Equal(ToolResultStatus.Success, result.Status);
            Assert.Equal(
                new[] { "06 - DN50", "01 - DN15", "09 - DN100", "02 - DN20", "03 - DN25", "04 - DN32", "05 - DN40", "07 - DN65", "08 - DN80", "10 - DN125" },
                document.FamilyManager.Types.Select(t => t.Name));
            // Т3 holds DN20 and was current, so the current type stays the same type and now has
            // the new name 02 - DN20.
            Assert.Equal("02 - DN20", document.FamilyManager.CurrentType.Name);
        }

        [Fact]
        public void RenameTypesByDn_WithoutDnFails()
        {
            var result = Run(Open("""{ "types": [ { "name": "Т1" } ] }"""), "Переименовать типы по DN");

            Assert.Equal(ToolResultStatus.Failed, result.Status);
            Assert.Equal("Параметр DN не найден", result.Message);
        }
    }
}
