/*
 * Checks the preview view, reference planes, service zone, detail levels and material rules. Each
 * case starts from a fresh air terminal or from FanCoil, a mechanical-equipment variant, and
 * asserts rule codes along with the texts of selected warnings.
 */
using System.Linq;
using Xunit;

namespace FamiliesInfo.Tests
{
    /// <summary>Вид Preview, опорные плоскости, зона обслуживания, уровни детализации, материалы.</summary>
    public class GeometryRulesTests : FamilyFixture
    {
        [Fact]
        public void Preview_MissingTemplateOnlyOrConnectorsVisible()
        {
            // A Preview 3D view that is a template counts as no thumbnail and gives G04.
            var template = Validate(Families.AirTerminal().RemoveElements("View3D")
                .AddElement("""{ "class": "View3D", "name": "Preview", "isTemplate": true }"""));
            // Swapping the 3D view for a plan view keeps a thumbnail but removes the view that hid
            // connectors, which leads to G05.
            var visibleConnectors = Validate(Families.AirTerminal().RemoveElements("View3D")
                .AddElement("""{ "class": "ViewPlan", "name": "Миниатюра" }"""));

            Assert.Equal(new[] { "G04" }, Ids(template));
            Assert.False(template.Family.HasThumbnail);
            Assert.Equal(new[] { "G05" }, Ids(visibleConnectors));
            Assert.True(visibleConnectors.Family.HasThumbnail);
        }

        /// <summary>
        /// The ОБР code matches the mechanical equipment category that FanCoil sets.
        /// </summary>
        private const string Equipment = "Р1_ОБР_Фанкойл_Вентс_2024.rfa";

        /// <summary>
        /// Adds Р1_Мощность and Р1_Напряжение, so the only remaining codes come from planes and the
        /// service zone.
        /// </summary>
        private static System.Text.Json.Nodes.JsonObject FanCoil() => Families.AirTerminal()
            .Set("category", "OST_MechanicalEquipment")
            .SetValue("GP_Наименование", "Фанкойл").SetValue("GP_Завод изготовитель", "Вентс")
            .AddParameter("""{ "name": "Р1_Мощность", "storageType": "Double" }""")
            .AddParameter("""{ "name": "Р1_Напряжение", "storageType": "Double" }""");

        [Fact]
        public void Geometry_ReferencePlanesAndServiceZone()
        {
            // With no centre reference planes and no service zone, GE01 and GE03 appear as
            // warnings, and the GE01 details name both missing planes.
            var bare = Validate(Equipment, FanCoil());
            // Russian plane names satisfy GE01. A nested service-zone family without the
            // visibility parameter still leaves GE03, with its own description.
            var zoneWithoutParameter = Validate(Equipment, FanCoil()
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Передняя/Задняя)" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Центр (Левая/Правая)" }""")
                .AddElement("""{ "class": "Family", "name": "Р1_АРТ_Зона обслуживания" }"""));
            // English plane names are accepted too, and the Р1_Зона обслуживания parameter alone,
            // with no nested family, clears GE03.
            var complete = Validate(Equipment, FanCoil()
                .AddElement("""{ "class": "ReferencePlane", "name": "Center (Front/Back)" }""")
                .AddElement("""{ "class": "ReferencePlane", "name": "Center (Left/Right)" }""")
                .AddParameter("""{ "name": "Р1_Зона обслуживания", "storageType": "Integer" }"""));

            Assert.Equal(new[] { "GE01", "GE03" }, Ids(bare));
            Assert.Equal("Отсутствует: горизонтальная плоскость по центру коннекторов, вертикальная плоскость по центру геометрии. Согласно п. 3.1.1 регламента, канальное оборудование должно иметь горизонтальную плоскость по центру коннекторов и вертикальную по центру геометрии.",
                bare.Warnings.Single(w => w.RuleId == "GE01").Details);
            Assert.Equal("Семейство зоны обслуживания найдено, но отсутствует параметр управления видимостью",
                Assert.Single(zoneWithoutParameter.Warnings, w => w.RuleId == "GE03").Description);
            Assert.Empty(Ids(complete));
        }

        [Fact]
        public void Lod_SameGeometryOnEveryLevelWarns_AndMaterialsCounted()
        {
            // One solid with no detail levels, nested in a GeometryInstance, triggers LOD01. One
            // of its three faces has material -1, giving MAT02 with a bare count.
            var sameEverywhere = Validate(Families.AirTerminal().RemoveElements("Extrusion").AddElement("""
                { "class": "GenericForm", "geometry": [ { "class": "GeometryInstance", "geometry": [
                    { "class": "Solid", "volume": 1.0, "faces": [ { "material": 501 }, { "material": 501 }, { "material": -1 } ] } ] } ] }
                """));
            // Two of three counted faces have material -1. The zero-volume solid's face is left
            // out of the total of 3, and the share 2/3 ≈ 66.7% appears rounded as 67% under MAT01.
            var mostlyWithout = Validate(Families.AirTerminal().RemoveElements("Extrusion").AddElement("""
                { "class": "Extrusion", "geometry": [
                    { "class": "Solid", "volume": 1.0, "faces": [ { "material": -1 }, { "material": -1 }, { "material": 501 } ], "detailLevels": [ "Medium", "Fine" ] },
                    { "class": "Solid", "volume": 0.0, "faces": [ { "material": -1 } ] } ] }
                """));

            Assert.Equal(new[] { "LOD01", "MAT02" }, Ids(sameEverywhere));
            Assert.Equal("Граней без материала: 1 из 3", sameEverywhere.Warnings.Single(w => w.RuleId == "MAT02").Details);
            Assert.Equal(new[] { "MAT01" }, Ids(mostlyWithout));
            Assert.Equal("Граней без материала: 2 из 3 (67%)", mostlyWithout.Warnings.Single().Details);
        }
    }
}
