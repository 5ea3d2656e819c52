/*
 * Validates air-terminal families with added nested Family, FamilySymbol and FamilyInstance
 * elements. It checks which rule ids are reported for them and how NestedFamilies is filled, in
 * the order of the Family elements.
 */
using System.Linq;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Вложенные семейства: ФОП, имена, метки, связь параметров.</summary>
    public class NestedRulesTests : FamilyFixture
    {
        [Fact]
        public void Nested_SharedWithFopNamesTagsAndParameterLinks()
        {
            // Adds a named nested family whose type carries GP_Наименование and whose instance has
            // a plain parameter. It also adds a name ending in "(1)" and a name with an unlisted
            // prefix, which together lead to the codes expected below.
            var family = Families.AirTerminal()
                .AddElement("""{ "class": "Family", "name": "Р1_АРТ_В_Кран" }""")
                .AddElement("""{ "class": "FamilySymbol", "name": "DN15", "family": "Р1_АРТ_В_Кран", "parameters": [ { "name": "GP_Наименование", "value": "Кран" } ] }""")
                .AddElement("""{ "class": "FamilyInstance", "family": "Р1_АРТ_В_Кран", "parameters": [ { "name": "Ширина", "value": "1" } ] }""")
                .AddElement("""{ "class": "Family", "name": "Кран(1)" }""")
                .AddElement("""{ "class": "Family", "name": "Р1_ХХХ_Кран" }""");

            var result = Validate(family);

            Assert.Equal(new[] { "F07", "G06", "G14", "NF01", "NF02", "NF03", "P07" }, Ids(result));
            Assert.Equal(new[] { "Р1_АРТ_В_Кран", "Кран(1)", "Р1_ХХХ_Кран" }, result.Family.NestedFamilies.Select(n => n.Name));
            // The nested family whose type holds GP_Наименование is expected to be included in
            // schedules.
            Assert.True(result.Family.NestedFamilies[0].IncludeInSchedule);
        }

        [Fact]
        public void Nested_LinkedParametersAndComplexTag_Pass()
        {
            var family = Families.AirTerminal()
                .AddElement("""{ "class": "Family", "name": "Р1_АРТ_В_Кран" }""")
                .AddElement("""{ "class": "FamilySymbol", "name": "DN15", "family": "Р1_АРТ_В_Кран", "parameters": [ { "name": "GP_Наименование", "value": "Кран" } ] }""")
                .AddElement("""{ "class": "FamilyInstance", "family": "Р1_АРТ_В_Кран", "parameters": [ { "id": -1006205, "name": "Видимость", "value": "1", "readOnly": true } ] }""");

            // Uses this file name and an instance parameter that has an id and readOnly set. With
            // these inputs only G06 is expected, so the nested rules that fired in the test above
            // are satisfied.
            var result = Validate("Р1_ВЗР_К_Решетка вентиляционная_Арктос_2024.rfa", family);

            Assert.Equal(new[] { "G06" }, Ids(result));
        }
    }
}
