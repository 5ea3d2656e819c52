/*
 * Builds the family JSON that the Revit stub reads and edits it for tests. AirTerminal parses a
 * new compliant air terminal on every call. Each extension method changes that object in place and
 * returns it, so calls chain, and an object reused after an edit keeps the edit. Keys are read
 * with the null-forgiving operator, so a family without parameters, types or elements arrays
 * throws rather than being skipped.
 */
using System.Linq;
using System.Text.Json.Nodes;

namespace FamiliesInfo.Tests
{
    /// <summary>Файлы семейств для заглушки Revit: соответствующий требованиям воздухораспределитель ОВ и правки к нему.</summary>
    internal static class Families
    {
        /// <summary>
        /// The file name used by Validate(JsonObject). Its name and maker parts match the default
        /// type's GP_Наименование and GP_Завод изготовитель values.
        /// </summary>
        public const string AirTerminalFile = "Р1_ВЗР_Решетка вентиляционная_Арктос_2024.rfa";

        /// <summary>
        /// The preview view hides category -2007000, which is OST_Connector in the stub enum. The
        /// connector links RBS_DUCT_FLOW_PARAM to GP_Расход. The first solid is present at Medium
        /// and Fine and the second only at Fine, so the geometry differs between detail levels.
        /// </summary>
        public static JsonObject AirTerminal() => JsonNode.Parse("""
            {
              "version": "2024",
              "category": "OST_DuctTerminal", "categoryName": "Воздухораспределители",
              "familyParameters": [ { "name": "FAMILY_HOSTING_BEHAVIOR", "value": "0" }, { "name": "FAMILY_CONTENT_PART_TYPE", "value": "0" } ],
              "parameters": [
                { "name": "GP_Наименование", "shared": true, "guid": "0b3c9f4e-1d2a-4b5c-8e6f-000000000001" },
                { "name": "GP_Обозначение", "shared": true },
                { "name": "GP_Код изделия", "shared": true },
                { "name": "GP_Завод-изготовитель", "shared": true },
                { "name": "GP_Завод изготовитель", "shared": true },
                { "name": "GP_Единица измерения", "shared": true },
                { "name": "GP_Код оборудования", "shared": true },
                { "name": "GP_Масса", "shared": true, "storageType": "Double" },
                { "name": "GP_Количество_Новый", "shared": true, "instance": true, "storageType": "Double" },
                { "name": "Р1_Сортировка_Новый", "shared": true, "instance": true },
                { "name": "Р1_Группирование", "shared": true, "instance": true },
                { "name": "GP_Этаж", "shared": true, "instance": true },
                { "name": "Р1_Секция", "shared": true, "instance": true },
                { "name": "GP_Расход", "shared": true, "instance": true, "storageType": "Double" },
                { "name": "Коэффициент потерь", "storageType": "Double" },
                { "name": "Диаметр", "storageType": "Double" }
              ],
              "types": [ { "name": "По умолчанию", "values": {
                "GP_Наименование": "Решетка вентиляционная", "GP_Завод изготовитель": "Арктос", "GP_Обозначение": "АМН 200",
                "GP_Единица измерения": "шт.", "Коэффициент потерь": "1.2", "Диаметр": "0.65" } } ],
              "elements": [
                { "class": "View3D", "name": "Preview", "viewType": "ThreeD", "hiddenCategories": [ -2007000 ] },
                { "class": "ConnectorElement", "shape": "Round", "domain": "DomainHvac", "parameters": [
                    { "name": "RBS_CONNECTOR_RADIUS", "value": "0.33" },
                    { "name": "RBS_DUCT_SYSTEM_TYPE_PARAM", "value": "Приточный воздух" },
                    { "name": "CONNECTOR_FLOW_CONFIGURATION", "value": "Заданный" },
                    { "name": "RBS_DUCT_FLOW_PARAM", "value": "0", "associated": "GP_Расход" } ] },
                { "class": "Extrusion", "geometry": [
                    { "class": "Solid", "volume": 1.0, "faces": [ { "material": 501 }, { "material": 501 } ], "detailLevels": [ "Medium", "Fine" ] },
                    { "class": "Solid", "volume": 0.5, "faces": [ { "material": 501 } ], "detailLevels": [ "Fine" ] } ] }
              ]
            }
            """)!.AsObject();

        public static JsonObject Set(this JsonObject family, string key, JsonNode? value)
        {
            // A null value stores a JSON null under the key; it does not remove the key.
            family[key] = value;
            return family;
        }

        public static JsonObject AddParameter(this JsonObject family, string json)
        {
            family["parameters"]!.AsArray().Add(JsonNode.Parse(json));
            return family;
        }

        public static JsonObject RemoveParameter(this JsonObject family, string name)
        {
            var parameters = family["parameters"]!.AsArray();
            // Single throws unless exactly one parameter has the name, so removing an absent
            // parameter, or the same one twice, fails the test.
            parameters.Remove(parameters.Single(p => (string?)p!["name"] == name));
            return family;
        }

        public static JsonObject SetValue(this JsonObject family, string parameter, string? value)
        {
            // Only the first type's values are edited; a null value writes a JSON null.
            family["types"]![0]!["values"]![parameter] = value;
            return family;
        }

        public static JsonObject AddElement(this JsonObject family, string json)
        {
            family["elements"]!.AsArray().Add(JsonNode.Parse(json));
            return family;
        }

        public static JsonObject RemoveElements(this JsonObject family, string elementClass)
        {
            var elements = family["elements"]!.AsArray();
            // ToList collects the matches before removal, so the array is not changed while the
            // query is still enumerating it.
            foreach (var element in elements.Where(e => (string?)e!["class"] == elementClass).ToList())
                elements.Remove(element);
            return family;
        }

        /// <summary>Домен первого коннектора.</summary>
        public static JsonObject SetDomain(this JsonObject family, string domain)
        {
            // First throws when the family has no ConnectorElement, for instance after
            // RemoveElements("ConnectorElement").
            family["elements"]!.AsArray().First(e => (string?)e!["class"] == "ConnectorElement")!["domain"] = domain;
            return family;
        }

        /// <summary>Параметр первого коннектора (null — убрать).</summary>
        public static JsonObject SetConnector(this JsonObject family, string parameter, string? value, string? associated = null)
        {
            // Targets the first connector in element order, which must have a parameters array;
            // connectors added later are never touched.
            var parameters = family["elements"]!.AsArray().First(e => (string?)e!["class"] == "ConnectorElement")!["parameters"]!.AsArray();
            // Only the first entry with that name is removed; the new entry is then appended at
            // the end.
            var existing = parameters.FirstOrDefault(p => (string?)p!["name"] == parameter);
            if (existing != null)
                parameters.Remove(existing);
            if (value != null)
                parameters.Add(new JsonObject { ["name"] = parameter, ["value"] = value, ["associated"] = associated });
            return family;
        }
    }
}
