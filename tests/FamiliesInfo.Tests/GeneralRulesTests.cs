/*
 * Checks general family rules, file-name parsing, third-party parameters and the name dictionary
 * on edited copies of the compliant air terminal. The asserts cover sorted rule codes and exact
 * detail texts.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Общие требования, имя файла, параметры и справочник наименований.</summary>
    public class GeneralRulesTests : FamilyFixture
    {
        [Fact]
        public void General_ImportsFaceBasedAndTypeNames()
        {
            var family = Families.AirTerminal()
                .AddElement("""{ "class": "ImportInstance", "name": "план.dwg" }""");
            // Adds a family parameter with an explicit id and value 1, which the parsed family
            // then reports as face based.
            family["familyParameters"]!.AsArray().Add(JsonNode.Parse("""{ "id": -1012843, "name": "На основе грани", "value": "1" }"""));
            // Renames the default type and adds a second type with no values. TypeCount becomes 2,
            // and the G13 details name that type with GP_Единица измерения, GP_Наименование and
            // GP_Обозначение.
            family["types"]![0]!["name"] = "1 - Основной";
            family["types"]!.AsArray().Add(JsonNode.Parse("""{ "name": "Второй" }"""));

            var result = Validate(family);

            Assert.Equal(new[] { "G07", "G08", "G12", "G13" }, Ids(result));
            Assert.True(result.Family.IsFaceBased);
            Assert.Equal(2, result.Family.TypeCount);
            Assert.Contains("'Второй': GP_Единица измерения, GP_Наименование, GP_Обозначение", result.Violations.Single(v => v.RuleId == "G13").Details);
        }

        [Fact]
        public void Filename_FormatCodeAndFieldsMustMatchFamily()
        {
            // The code ХХХ, the "(копия)" in the name and the maker Вентс instead of Арктос all
            // conflict with the family.
            var wrongFields = Ids(Validate("Р1_ХХХ_Решетка (копия)_Вентс_2024.rfa", Families.AirTerminal()));
            // A well-formed name whose ОБР code does not fit the duct terminal category gives only
            // F03.
            var wrongCategory = Ids(Validate("Р1_ОБР_Решетка вентиляционная_Арктос_2024.rfa", Families.AirTerminal()));

            Assert.Equal(new[] { "F02", "F04", "F05", "NM01", "NM02" }, wrongFields);
            Assert.Equal(new[] { "F03" }, wrongCategory);
        }

        [Fact]
        public void Parameters_ThirdPartyMissingAdskAndDictionary()
        {
            // Adds two unknown shared parameters, one with the ADSK prefix, removes the required
            // GP_Код изделия, and misspells the name and maker values.
            var family = Families.AirTerminal()
                .AddParameter("""{ "name": "Производитель", "shared": true }""")
                .AddParameter("""{ "name": "ADSK_Масса", "shared": true }""")
                .RemoveParameter("GP_Код изделия")
                .SetValue("GP_Наименование", "Решотка вентиляционная")
                .SetValue("GP_Завод изготовитель", "Арктас");

            // The file name repeats the misspellings, so no F rule fires, and NP01 and NP02
            // suggest the correctly spelt values.
            var result = Validate("Р1_ВЗР_Решотка вентиляционная_Арктас_2024.rfa", family);

            Assert.Equal(new[] { "NP01", "NP02", "P01", "P02", "P07" }, Ids(result));
            // P01 lists the third-party parameters in the order they were added.
            Assert.Equal("Параметры: Производитель, ADSK_Масса", result.Violations.Single(v => v.RuleId == "P01").Details);
            Assert.Equal("Возможно: Решетка вентиляционная", result.Violations.Single(v => v.RuleId == "NP01").Details);
            Assert.Equal("Возможно: Арктос", result.Violations.Single(v => v.RuleId == "NP02").Details);
            // The parsed model keeps the misspelt value exactly as written.
            Assert.Contains(result.Family.Parameters, p => p.Name == "GP_Наименование" && p.IsShared && (string)p.Value == "Решотка вентиляционная");
        }
    }
}
