/*
 * Checks the connector and part-type rules. Each test takes the compliant air terminal from
 * Families, edits its JSON, runs it through the fixture's Validate, and compares the sorted
 * distinct rule codes or the parsed family model. The expected codes come from Ids, so any extra
 * or missing rule makes the equality asserts fail.
 */
using System.Linq;
using System.Text.Json.Nodes;
using FamiliesInfo.Core.Models;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Коннекторы и тип детали.</summary>
    public class ConnectorRulesTests : FamilyFixture
    {
        [Fact]
        public void Connectors_MissingOnAirTerminal_Warns()
        {
            // Removing every ConnectorElement from an otherwise compliant family leaves only C00.
            var result = Validate(Families.AirTerminal().RemoveElements("ConnectorElement"));

            Assert.Equal(new[] { "C00" }, Ids(result));
        }

        [Fact]
        public void Connectors_SizesClassificationPairsAndFlowParameters()
        {
            // Drops the type's Диаметр parameter and recreates GP_Расход without the instance flag
            // and Коэффициент потерь as instance. It also gives the first connector a plumbing
            // system name and appends a second, rectangular connector with no parameters.
            var family = Families.AirTerminal()
                .RemoveParameter("Диаметр")
                .RemoveParameter("GP_Расход").AddParameter("""{ "name": "GP_Расход", "shared": true, "storageType": "Double" }""")
                .RemoveParameter("Коэффициент потерь").AddParameter("""{ "name": "Коэффициент потерь", "instance": true, "storageType": "Double" }""")
                .SetConnector("RBS_DUCT_SYSTEM_TYPE_PARAM", "Бытовая канализация")
                .AddElement("""{ "class": "ConnectorElement", "shape": "Rectangular", "domain": "DomainHvac" }""");

            var result = Validate(family);

            Assert.Equal(new[] { "C01", "C06", "G10", "G11", "HC01", "HC02", "HC03" }, Ids(result));
            var connectors = result.Family.Connectors;
            // Connectors keep element order: the fixture's round connector comes first and the
            // appended rectangular one second. The first connector's radius 0.33 is its
            // RBS_CONNECTOR_RADIUS string read as a number.
            Assert.Equal(new[] { "Round", "Rectangular" }, connectors.Select(c => c.Shape));
            Assert.Equal(0.33, connectors[0].Radius);
            Assert.Equal("Бытовая канализация", connectors[0].SystemClassification);
            Assert.Equal("DomainHvac", connectors[1].Domain);
        }

        [Fact]
        public void DetailType_FromFamilyParameterOrCategory()
        {
            // Part type 7 is Transition in the PartType enum, while a duct terminal expects 0
            // (Normal), so D02 reports both under their Russian names.
            var wrong = Validate(Families.AirTerminal().Set("familyParameters", JsonNode.Parse("""[ { "name": "FAMILY_CONTENT_PART_TYPE", "value": "7" } ]""")));
            var byCategory = Validate(Families.AirTerminal().Set("familyParameters", new JsonArray()));
            // With no FAMILY_CONTENT_PART_TYPE value the type is taken from the category: a duct
            // terminal yields Нормальный, while a pipe fitting is expected to raise a D07 warning.
            var unknown = Validate("Р1_СДТ_Отвод_Valtec_2024.rfa", Families.AirTerminal()
                .Set("category", "OST_PipeFitting").Set("familyParameters", new JsonArray()));

            Assert.Equal(new[] { "D02" }, Ids(wrong));
            Assert.Equal("Ожидается: Нормальный. Факт: Переход", wrong.Violations.Single().Details);
            Assert.Empty(Ids(byCategory));
            Assert.Equal("Part Type: Нормальный", byCategory.Family.DefaultTypeName);
            Assert.Contains(unknown.Warnings, w => w.RuleId == "D07");
        }
    }
}
