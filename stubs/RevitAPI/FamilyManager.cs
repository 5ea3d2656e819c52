// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): параметры и типоразмеры семейства,
// файл общих параметров.
using System.Collections;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Autodesk.Revit.DB
{
    public class FamilyParameter
    {
        [JsonInclude, JsonPropertyName("key")] internal int Key;
        [JsonInclude, JsonPropertyName("name")] internal string Name = string.Empty;
        [JsonInclude, JsonPropertyName("group")] internal BuiltInParameterGroup Group = BuiltInParameterGroup.INVALID;
        [JsonInclude, JsonPropertyName("builtIn")] internal BuiltInParameter? BuiltIn;
        [JsonInclude, JsonPropertyName("guid")] internal Guid? Guid;
        [JsonInclude, JsonPropertyName("formula")] internal string? Formula;

        [JsonIgnore] public Definition Definition => new Definition(Name, Group);
        [JsonInclude, JsonPropertyName("instance")] public bool IsInstance { get; internal set; }
        [JsonInclude, JsonPropertyName("shared")] public bool IsShared { get; internal set; }
        [JsonInclude, JsonPropertyName("storageType")] public StorageType StorageType { get; internal set; } = StorageType.String;
        [JsonIgnore] public Guid GUID => Guid ?? System.Guid.Empty;
        [JsonIgnore] public bool IsDeterminedByFormula => !string.IsNullOrEmpty(Formula);
    }

    public class FamilyType
    {
        [JsonInclude, JsonPropertyName("key")] internal int Key;
        /// <summary>Значения параметров по имени параметра (числа — в инвариантной записи).</summary>
        [JsonInclude, JsonPropertyName("values")] internal Dictionary<string, string?> Values = new();

        [JsonInclude, JsonPropertyName("name")] public string Name { get; internal set; } = string.Empty;

        private string? Get(FamilyParameter parameter) => Values.TryGetValue(parameter.Name, out var value) ? value : null;

        public bool HasValue(FamilyParameter parameter) => Get(parameter) != null;
        public string? AsString(FamilyParameter parameter) => Get(parameter);
        /// <summary>
        /// The stored text comes back unchanged, while Revit formats the value in the document's
        /// units.
        /// </summary>
        public string? AsValueString(FamilyParameter parameter) => Get(parameter);
        public int? AsInteger(FamilyParameter parameter)
            => int.TryParse(Get(parameter), NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : null;
        public double? AsDouble(FamilyParameter parameter)
            => double.TryParse(Get(parameter), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        public ElementId? AsElementId(FamilyParameter parameter) => AsInteger(parameter) is int id ? new ElementId(id) : null;
    }

    public class FamilyTypeSet : IEnumerable<FamilyType>
    {
        private readonly List<FamilyType> _types;

        internal FamilyTypeSet(IEnumerable<FamilyType> types) { _types = types.ToList(); }

        public int Size => _types.Count;
        public IEnumerator<FamilyType> GetEnumerator() => _types.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FamilyManager
    {
        private readonly Document _document;

        internal FamilyManager(Document document) { _document = document; }

        private FamilyFile Data => _document.Data;

        public IList<FamilyParameter> Parameters => Data.Parameters.ToList();

        public FamilyTypeSet Types => new FamilyTypeSet(Data.Types);

        public FamilyType? CurrentType
        {
            get => Data.Types.FirstOrDefault(t => t.Name == Data.CurrentType) ?? Data.Types.FirstOrDefault();
            // The current type changes without a transaction and null is accepted, after which the
            // getter falls back to the first type; Revit requires an open transaction and rejects
            // null.
            set => Data.CurrentType = value?.Name;
        }

        public FamilyParameter? get_Parameter(string name) => Data.Parameters.FirstOrDefault(p => p.Name == name);

        public FamilyParameter? get_Parameter(BuiltInParameter parameter) => Data.Parameters.FirstOrDefault(p => p.BuiltIn == parameter);

        /// <summary>Параметр семейства, с которым связан параметр элемента (или null).</summary>
        public FamilyParameter? GetAssociatedFamilyParameter(Parameter elementParameter)
            => elementParameter.Associated == null ? null : get_Parameter(elementParameter.Associated);

        public FamilyType NewType(string typeName)
        {
            _document.EnsureModifiable();
            CheckTypeName(typeName);
            var type = new FamilyType { Name = typeName, Key = NextKey() };
            if (CurrentType != null)
                type.Values = new Dictionary<string, string?>(CurrentType.Values);
            Data.Types.Add(type);
            Data.CurrentType = typeName;
            return type;
        }

        public void RenameCurrentType(string typeName)
        {
            _document.EnsureModifiable();
            var current = CurrentType ?? throw new InvalidOperationException("The family has no current type.");
            if (current.Name == typeName)
                return;
            CheckTypeName(typeName);
            current.Name = typeName;
            Data.CurrentType = typeName;
        }

        public FamilyParameter AddParameter(ExternalDefinition definition, BuiltInParameterGroup group, bool isInstance)
        {
            _document.EnsureModifiable();
            CheckParameterName(definition.Name);
            var parameter = new FamilyParameter
            {
                Key = NextKey(), Name = definition.Name, Group = group, IsInstance = isInstance,
                IsShared = true, Guid = definition.Guid, StorageType = definition.StorageType
            };
            Data.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>Заменяет общий параметр параметром семейства с новым именем.</summary>
        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, string parameterName, BuiltInParameterGroup group, bool isInstance)
        {
            _document.EnsureModifiable();
            if (!currentParameter.IsShared)
                throw new ArgumentException("Only a shared parameter can be replaced by a family parameter.");
            CheckParameterName(parameterName);
            Rename(currentParameter, parameterName);
            currentParameter.Group = group;
            currentParameter.IsInstance = isInstance;
            currentParameter.IsShared = false;
            currentParameter.Guid = null;
            return currentParameter;
        }

        /// <summary>Заменяет параметр семейства общим параметром.</summary>
        public FamilyParameter ReplaceParameter(FamilyParameter currentParameter, ExternalDefinition definition, BuiltInParameterGroup group, bool isInstance)
        {
            _document.EnsureModifiable();
            if (currentParameter.IsShared)
                throw new ArgumentException("Only a family parameter can be replaced by a shared parameter.");
            CheckParameterName(definition.Name);
            Rename(currentParameter, definition.Name);
            currentParameter.Group = group;
            currentParameter.IsInstance = isInstance;
            currentParameter.IsShared = true;
            currentParameter.Guid = definition.Guid;
            return currentParameter;
        }

        public void RemoveParameter(FamilyParameter parameter)
        {
            _document.EnsureModifiable();
            if (parameter.BuiltIn != null || !Data.Parameters.Remove(parameter))
                throw new ArgumentException($"Parameter '{parameter.Name}' cannot be removed.");
            foreach (var type in Data.Types)
                type.Values.Remove(parameter.Name);
        }

        public void SetFormula(FamilyParameter parameter, string? formula)
        {
            _document.EnsureModifiable();
            // Any text is stored as the formula without parsing it or checking its units and
            // references, while Revit rejects an invalid formula with an exception.
            parameter.Formula = formula;
            // Формулу-константу (текст в кавычках или число) Revit сразу вычисляет в значение каждого типоразмера
            var literal = formula is { Length: >= 2 } && formula[0] == '"' && formula[formula.Length - 1] == '"'
                ? formula.Substring(1, formula.Length - 2)
                : double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? formula : null;
            if (literal != null)
                foreach (var type in Data.Types)
                    type.Values[parameter.Name] = literal;
        }

        public void Set(FamilyParameter parameter, string value)
        {
            _document.EnsureModifiable();
            if (parameter.StorageType != StorageType.String)
                throw new ArgumentException($"Parameter '{parameter.Name}' is not a text parameter.");
            var current = CurrentType ?? throw new InvalidOperationException("The family has no current type.");
            current.Values[parameter.Name] = value;
        }

        private void Rename(FamilyParameter parameter, string name)
        {
            foreach (var type in Data.Types)
            {
                if (type.Values.TryGetValue(parameter.Name, out var value))
                {
                    type.Values.Remove(parameter.Name);
                    type.Values[name] = value;
                }
            }
            parameter.Name = name;
        }

        private void CheckParameterName(string name)
        {
            if (get_Parameter(name) != null)
                throw new ArgumentException($"Parameter '{name}' already exists.");
        }

        private void CheckTypeName(string name)
        {
            if (Data.Types.Any(t => t.Name == name))
                throw new ArgumentException($"Type '{name}' already exists.");
        }

        private int NextKey() => Data.Parameters.Select(p => p.Key).Concat(Data.Types.Select(t => t.Key)).DefaultIfEmpty(0).Max() + 1;
    }

    // === Файл общих параметров: строки *GROUP/*PARAM через табуляцию ===

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, StorageType storageType)
            : base(name, BuiltInParameterGroup.INVALID)
        {
            Guid = guid;
            StorageType = storageType;
        }

        internal Guid Guid { get; }
        internal StorageType StorageType { get; }
    }

    public class Definitions
    {
        private readonly List<ExternalDefinition> _definitions = new();

        internal void Add(ExternalDefinition definition) => _definitions.Add(definition);

        public Definition? this[string name] => _definitions.FirstOrDefault(d => d.Name == name);
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }

        internal string Name { get; }
        public Definitions Definitions { get; } = new();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> _groups = new();

        internal void Add(DefinitionGroup group) => _groups.Add(group);

        public DefinitionGroup? this[string name] => _groups.FirstOrDefault(g => g.Name == name);
    }

    public class DefinitionFile
    {
        private DefinitionFile() { }

        public DefinitionGroups Groups { get; } = new();

        internal static DefinitionFile Read(string path)
        {
            var file = new DefinitionFile();
            var groupsById = new Dictionary<string, DefinitionGroup>();
            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split('\t');
                if (parts[0] == "GROUP" && parts.Length >= 3)
                {
                    groupsById[parts[1]] = new DefinitionGroup(parts[2]);
                    file.Groups.Add(groupsById[parts[1]]);
                }
                else if (parts[0] == "PARAM" && parts.Length >= 6 && groupsById.TryGetValue(parts[5], out var group))
                {
                    group.Definitions.Add(new ExternalDefinition(parts[2], new Guid(parts[1]), StorageOf(parts[3])));
                }
            }
            return file;
        }

        /// <summary>
        /// Every data type other than TEXT, URL, INTEGER and YESNO becomes Double, so MATERIAL,
        /// which Revit stores as an element id, reads as Double here.
        /// </summary>
        private static StorageType StorageOf(string dataType) => dataType switch
        {
            "TEXT" or "URL" => StorageType.String,
            "INTEGER" or "YESNO" => StorageType.Integer,
            _ => StorageType.Double
        };
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public class Application
    {
        /// <param name="versionNumber">Год версии Revit, которую изображает заглушка.</param>
        public Application(string versionNumber) { VersionNumber = versionNumber; }

        public string VersionNumber { get; }

        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>Читает файл семейства; файл не в формате заглушки (например, настоящий .rfa) даёт исключение.</summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
            => new Document(this, modelPath.UserVisiblePath, FamilyFile.Read(modelPath.UserVisiblePath));

        public DefinitionFile? OpenSharedParameterFile()
            => File.Exists(SharedParametersFilename) ? DefinitionFile.Read(SharedParametersFilename) : null;
    }
}
