/*
 * Exercises the HVAC, plumbing, electrical and low-current validators by recategorising and
 * renaming the compliant air terminal, then checks rule codes, descriptions and details. The
 * plumbing, electrical and low-current tests call SelectDivision first, so the settings file names
 * that division before validation runs. The HVAC tests save no division and run with whatever the
 * settings service loads by default. Every case builds a freshly parsed family, because the
 * Families helpers mutate the object they are given.
 */
using System.Linq;
using System.Text.Json.Nodes;
using FamiliesInfo.Core.Models;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Валидаторы разделов и категорий: ОВ, ВК, ЭЛ, СС.</summary>
    public class DisciplineRulesTests : FamilyFixture
    {
        /// <summary>
        /// Replaces the category and the first type's name and maker values so they agree with the
        /// file names passed to Validate. For example, Вентилятор канальный and Вентс match
        /// Р1_ОБР_Вентилятор канальный_Вентс_2024.rfa.
        /// </summary>
        private static JsonObject Renamed(string name, string maker, string category) => Families.AirTerminal()
            .Set("category", category).SetValue("GP_Наименование", name).SetValue("GP_Завод изготовитель", maker);

        [Fact]
        public void Hvac_AirTerminalFlowConfigurationAndLink()
        {
            // The first connector's flow configuration becomes Переменный. A second round
            // connector is appended whose RBS_DUCT_FLOW_PARAM has no associated parameter, unlike
            // the fixture's first connector, which links it to GP_Расход.
            var family = Families.AirTerminal()
                .SetConnector("CONNECTOR_FLOW_CONFIGURATION", "Переменный")
                .AddElement("""
                    { "class": "ConnectorElement", "shape": "Round", "domain": "DomainHvac", "parameters": [
                        { "name": "RBS_CONNECTOR_RADIUS", "value": "0.33" },
                        { "name": "RBS_DUCT_SYSTEM_TYPE_PARAM", "value": "Отработанный воздух" },
                        { "name": "CONNECTOR_FLOW_CONFIGURATION", "value": "Переменный" },
                        { "name": "RBS_DUCT_FLOW_PARAM", "value": "0" } ] }
                    """);

            Assert.Equal(new[] { "C04", "C05", "C06", "G11" }, Ids(Validate(family)));
        }

        [Fact]
        public void Hvac_FireDamperAndFittingClassification()
        {
            const string file = "Р1_АРВ_Клапан противопожарный_Вентс_2024.rfa";
            // A local function, so each Validate call gets a newly parsed family; reusing one
            // object would carry the parameters added for one case into the next. Every damper
            // case gets part type -1 and both centre reference planes.
            JsonObject Damper() => Renamed("Клапан противопожарный", "Вентс", "OST_DuctAccessory")
                .Set("familyParameters", JsonNode.Parse("""[ { "name": "FAMILY_CONTENT_PART_TYPE", "value": "-1" } ]"""))
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Передняя/Задняя)" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Левая/Правая)" }""");

            var missing = Validate(file, Damper());
            var empty = Validate(file, Damper().AddParameter("""{ "name": "Р1_Противопожарный клапан", "storageType": "Integer" }"""));
            var formula = Validate(file, Damper().SetConnector("RBS_DUCT_SYSTEM_TYPE_PARAM", "Фитинг")
                .AddParameter("""{ "name": "Р1_Противопожарный клапан", "storageType": "Integer", "formula": "1=1" }"""));

            // With no Р1_Противопожарный клапан parameter, S01 is a violation. Adding the
            // parameter without a formula turns S01 into a warning. Adding the formula together
            // with the Фитинг system type on the connector leaves no codes at all, C01 included.
            Assert.Equal(new[] { "C01", "S01" }, Ids(missing));
            Assert.Contains(missing.Violations, v => v.RuleId == "S01");
            Assert.Contains(empty.Warnings, v => v.RuleId == "S01");
            Assert.Empty(Ids(formula));
        }

        [Fact]
        public void Hvac_FanFlowLinkAndEquipmentParameters()
        {
            // SetConnector rewrites RBS_DUCT_FLOW_PARAM without an associated parameter. That
            // breaks the fixture's link to GP_Расход and produces the S03 warning checked below.
            var family = Renamed("Вентилятор канальный", "Вентс", "OST_MechanicalEquipment")
                .SetConnector("RBS_DUCT_FLOW_PARAM", "0")
                .AddParameter("""{ "name": "Р1_Зона обслуживания", "storageType": "Integer" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Передняя/Задняя)" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Левая/Правая)" }""");

            var result = Validate("Р1_ОБР_Вентилятор канальный_Вентс_2024.rfa", family);

            Assert.Equal(new[] { "HP08", "HP09", "P02", "S03" }, Ids(result));
            // Single requires exactly one S03 warning, and its description names the parameter
            // that lost its connector link.
            Assert.Equal("Параметр 'GP_Расход' должен быть связан с коннектором", result.Warnings.Single(w => w.RuleId == "S03").Description);
        }

        /// <summary>
        /// Turns a renamed family into a piping one. The part type string is spliced in with $$
        /// interpolation, so {{partType}} is replaced while single braces stay literal JSON. The
        /// first connector then switches to the piping domain, loses its duct system type and gets
        /// a pipe system type.
        /// </summary>
        private static JsonObject Plumbing(string name, string maker, string category, string partType) => Renamed(name, maker, category)
            .Set("familyParameters", JsonNode.Parse($$"""[ { "name": "FAMILY_CONTENT_PART_TYPE", "value": "{{partType}}" } ]"""))
            .SetDomain("DomainPiping")
            .SetConnector("RBS_DUCT_SYSTEM_TYPE_PARAM", null)
            .SetConnector("RBS_PIPE_SYSTEM_TYPE_PARAM", "Бытовая канализация");

        [Fact]
        public void Plumbing_CollectorAndRevisionAccessories()
        {
            // Saved before the first Validate so the plumbing division is already in the settings
            // file when validation runs.
            SelectDivision(MepDivision.Plumbing);

            // The collector lacks the instance name and Система parameters that the revision case
            // adds, and its flow configuration stays Заданный. The two cases end with different CR
            // codes.
            var collector = Validate("Р1_АРТ_Коллектор_Valtec_2024.rfa", Plumbing("Коллектор", "Valtec", "OST_PipeAccessory", "-1"));
            var revision = Validate("Р1_АРТ_Ревизия_Valtec_2024.rfa", Plumbing("Ревизия", "Valtec", "OST_PipeAccessory", "-1")
                .AddParameter("""{ "name": "GP_Наименование экземпляра", "shared": true, "instance": true }""")
                .AddParameter("""{ "name": "Система", "instance": true }""")
                .SetConnector("CONNECTOR_FLOW_CONFIGURATION", "Расчетный"));

            Assert.Equal(new[] { "C03", "CR01", "P03", "VP04" }, Ids(collector));
            Assert.Equal(new[] { "CR02", "CR03" }, Ids(revision));
        }

        [Fact]
        public void Plumbing_SprinklerClassificationSprayPatternAndSubcategory()
        {
            SelectDivision(MepDivision.Plumbing);
            JsonObject Sprinkler() => Plumbing("Спринклер", "Рубеж", "OST_Sprinklers", "0")
                .AddParameter("""{ "name": "GP_Наименование экземпляра", "shared": true, "instance": true }""");

            // The bare sprinkler keeps the Бытовая канализация system and has no spray-pattern
            // subcategory or nested family. The complete case adds a water fire-suppression
            // system, the Эпюра распыления subcategory, and a nested family with a type and a
            // placed instance, after which no rule fires.
            var bare = Validate("Р1_СПР_Спринклер_Рубеж_2024.rfa", Sprinkler());
            var complete = Validate("Р1_СПР_Спринклер_Рубеж_2024.rfa", Sprinkler()
                .SetConnector("RBS_PIPE_SYSTEM_TYPE_PARAM", "Водяная система пожаротушения")
                .Set("subCategories", JsonNode.Parse("""[ "Эпюра распыления" ]"""))
                .AddElement("""{ "class": "Family", "name": "Р1_СПР_В_Эпюра распыления" }""")
                .AddElement("""{ "class": "FamilySymbol", "name": "Тип", "family": "Р1_СПР_В_Эпюра распыления" }""")
                .AddElement("""{ "class": "FamilyInstance", "family": "Р1_СПР_В_Эпюра распыления" }"""));

            Assert.Equal(new[] { "S06", "SP01" }, Ids(bare));
            // Single also requires S06 to appear exactly once among the violations.
            Assert.Single(bare.Violations, v => v.RuleId == "S06");
            Assert.Empty(Ids(complete));
        }

        [Fact]
        public void Plumbing_HeatingEquipmentPowerAndConnectors()
        {
            SelectDivision(MepDivision.Plumbing);
            // A radiator with only a Подача pipe connector. The violations name the missing power,
            // voltage and heat-output parameters and the missing return connector, in that order.
            var radiator = Plumbing("Радиатор", "Kermi", "OST_MechanicalEquipment", "0")
                .SetConnector("RBS_PIPE_SYSTEM_TYPE_PARAM", "Подача")
                .AddParameter("""{ "name": "GP_Наименование экземпляра", "shared": true, "instance": true }""")
                .AddParameter("""{ "name": "Р1_Зона обслуживания", "storageType": "Integer" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Передняя/Задняя)" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Левая/Правая)" }""");

            var result = Validate("Р1_ОБР_Радиатор_Kermi_2024.rfa", radiator);
            // radiator is mutated in place here and again on the next line. result was computed
            // earlier from the serialized JSON and is unaffected, but roundDuct inherits the
            // removed pipe system type.
            var ductOnly = Validate("Р1_ОБР_Радиатор_Kermi_2024.rfa", radiator.SetConnector("RBS_PIPE_SYSTEM_TYPE_PARAM", null));
            // The same object, switched to the HVAC domain with a 0.66 diameter and validated
            // under a fan file name; neither variant should raise S04.
            var roundDuct = Validate("Р1_ОБР_Вентилятор_Вентс_2024.rfa", radiator.SetDomain("DomainHvac").SetConnector("RBS_CONNECTOR_DIAMETER_PARAM", "0.66"));

            Assert.Equal(new[] { "S04", "S05" }, Ids(result));
            Assert.Equal(
                new[] { "Оборудование ВК: отсутствует параметр 'Р1_Мощность'", "Оборудование ВК: отсутствует параметр 'Р1_Напряжение'",
                        "Отопительный прибор: отсутствует параметр 'GP_Тепловая мощность'", "Отопительный прибор: отсутствует коннектор обратной жидкости (Return Hydronic)" },
                result.Violations.Select(v => v.Description));
            Assert.DoesNotContain("S04", Ids(ductOnly));
            Assert.DoesNotContain("S04", Ids(roundDuct));
        }

        [Fact]
        public void Electrical_EquipmentParametersAndConnector()
        {
            SelectDivision(MepDivision.Electrical);

            // A distribution board with no connector at all, giving EC01, EP04 and P04.
            var result = Validate("Р1_ЭЛО_Щит распределительный_IEK_2024.rfa",
                Renamed("Щит распределительный", "IEK", "OST_ElectricalEquipment").RemoveElements("ConnectorElement"));

            Assert.Equal(new[] { "EC01", "EP04", "P04" }, Ids(result));
        }

        [Fact]
        public void LowCurrent_FireAlarmConnectorDomainAndParameters()
        {
            SelectDivision(MepDivision.LowCurrent);
            // Replaces every connector with one round connector whose domain is spliced in with $$
            // interpolation, so only the domain differs between the two cases.
            JsonObject Detector(string domain) => Renamed("Извещатель пожарный дымовой", "Рубеж", "OST_FireAlarmDevices")
                .RemoveElements("ConnectorElement")
                .AddElement($$"""{ "class": "ConnectorElement", "shape": "Round", "domain": "{{domain}}" }""");
            const string file = "Р1_ЭЛП_Извещатель пожарный дымовой_Рубеж_2024.rfa";

            var hvacConnector = Validate(file, Detector("DomainHvac"));
            var conduit = Validate(file, Detector("DomainCableTrayConduit"));

            // An HVAC-domain connector on a fire alarm device is an S07 violation whose details
            // name the domain. A cable tray and conduit connector still triggers S07, but only as
            // a warning.
            Assert.Equal(new[] { "F03", "LC03", "LP01", "LP02", "P05", "S07", "S08" }, Ids(hvacConnector));
            Assert.Contains(hvacConnector.Violations, v => v.RuleId == "S07" && v.Details == "Текущий тип: DomainHvac");
            Assert.DoesNotContain(conduit.Violations, v => v.RuleId == "S07");
            Assert.Contains(conduit.Warnings, v => v.RuleId == "S07");
        }
    }
}
