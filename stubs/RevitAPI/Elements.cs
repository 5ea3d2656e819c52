// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): элементы семейства.
// Элементы хранятся в файле семейства (JSON) и читаются/пишутся System.Text.Json.
using System.Collections;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Autodesk.Revit.DB
{
    [JsonConverter(typeof(ElementIdConverter))]
    public class ElementId
    {
        internal ElementId(int value) { IntegerValue = value; }

        public ElementId(BuiltInCategory category) : this((int)category) { }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public int IntegerValue { get; }

        public override bool Equals(object? obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
        public static bool operator ==(ElementId? a, ElementId? b) => Equals(a, b);
        public static bool operator !=(ElementId? a, ElementId? b) => !Equals(a, b);
    }

    internal class ElementIdConverter : JsonConverter<ElementId>
    {
        public override ElementId Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
            => new ElementId(reader.GetInt32());

        public override void Write(System.Text.Json.Utf8JsonWriter writer, ElementId value, System.Text.Json.JsonSerializerOptions options)
            => writer.WriteNumberValue(value.IntegerValue);
    }

    public class Category
    {
        internal Category(BuiltInCategory id, string name, IEnumerable<Category>? subCategories = null)
        {
            Id = new ElementId(id);
            Name = name;
            SubCategories = subCategories?.ToList() ?? new List<Category>();
        }

        public ElementId Id { get; }
        public string Name { get; }
        public IEnumerable<Category> SubCategories { get; }
    }

    public class Definition
    {
        internal Definition(string name, BuiltInParameterGroup group) { Name = name; ParameterGroup = group; }

        public string Name { get; }
        public BuiltInParameterGroup ParameterGroup { get; }
    }

    /// <summary>Параметр элемента; имя — имя BuiltInParameter либо своё, id задаётся явно или по имени.</summary>
    public class Parameter
    {
        [JsonInclude, JsonPropertyName("name")] internal string NameValue = string.Empty;
        [JsonInclude, JsonPropertyName("id")] internal int? IdValue;
        [JsonInclude, JsonPropertyName("value")] internal string? Value;
        [JsonInclude, JsonPropertyName("readOnly")] internal bool ReadOnly;
        /// <summary>Имя параметра семейства, с которым связан параметр элемента.</summary>
        [JsonInclude, JsonPropertyName("associated")] internal string? Associated;

        /// <summary>
        /// Definition here always reports BuiltInParameterGroup.INVALID; in Revit,
        /// Definition.ParameterGroup gives the group the parameter is placed in.
        /// </summary>
        [JsonIgnore] public Definition Definition => new Definition(NameValue, BuiltInParameterGroup.INVALID);
        [JsonIgnore] public ElementId Id => new ElementId(IdValue ?? (Enum.TryParse<BuiltInParameter>(NameValue, out var bip) ? (int)bip : -1));
        [JsonIgnore] public bool HasValue => Value != null;
        [JsonIgnore] public bool IsReadOnly => ReadOnly;
        /// <summary>
        /// Both readers return the raw stored text for any parameter; in Revit AsString gives null
        /// for parameters not stored as strings, and AsValueString formats the value with the
        /// document's display units.
        /// </summary>
        public string? AsString() => Value;
        public string? AsValueString() => Value;
        public double AsDouble() => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        public int AsInteger() => int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : 0;
    }

    [JsonPolymorphic(TypeDiscriminatorPropertyName = "class")]
    [JsonDerivedType(typeof(Element), "Element")]
    [JsonDerivedType(typeof(ConnectorElement), "ConnectorElement")]
    [JsonDerivedType(typeof(View), "View")]
    [JsonDerivedType(typeof(ViewPlan), "ViewPlan")]
    [JsonDerivedType(typeof(View3D), "View3D")]
    [JsonDerivedType(typeof(ViewFamilyType), "ViewFamilyType")]
    [JsonDerivedType(typeof(Extrusion), "Extrusion")]
    [JsonDerivedType(typeof(Blend), "Blend")]
    [JsonDerivedType(typeof(GenericForm), "GenericForm")]
    [JsonDerivedType(typeof(ImportInstance), "ImportInstance")]
    [JsonDerivedType(typeof(ReferencePlane), "ReferencePlane")]
    [JsonDerivedType(typeof(SpatialElementCalculationPoint), "SpatialElementCalculationPoint")]
    [JsonDerivedType(typeof(Family), "Family")]
    [JsonDerivedType(typeof(FamilySymbol), "FamilySymbol")]
    [JsonDerivedType(typeof(FamilyInstance), "FamilyInstance")]
    public class Element
    {
        [JsonIgnore] internal Document? Document;
        [JsonInclude, JsonPropertyName("id")] internal int IdValue;
        [JsonInclude, JsonPropertyName("name")] internal string NameValue = string.Empty;
        [JsonInclude, JsonPropertyName("category")] internal BuiltInCategory? CategoryValue;
        [JsonInclude, JsonPropertyName("geometry")] internal List<GeometryObject> Geometry = new();

        [JsonIgnore] public ElementId Id => new ElementId(IdValue);

        [JsonIgnore]
        public virtual string Name
        {
            get => NameValue;
            set => NameValue = value;
        }

        [JsonInclude, JsonPropertyName("parameters")]
        public List<Parameter> Parameters { get; private set; } = new();

        public Parameter? get_Parameter(BuiltInParameter parameter)
            => Parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameter);

        /// <summary>
        /// Options.ComputeReferences is ignored here; in Revit it makes the returned geometry carry
        /// references usable for dimensions and other API calls.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
            => new GeometryElement(Geometry.Where(g => g.VisibleAt(options.DetailLevel)));
    }

    public class XYZ
    {
        [JsonConstructor]
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class Transform
    {
        internal Transform(XYZ basisZ) { BasisZ = basisZ; }

        public XYZ BasisZ { get; }
    }

    public class ConnectorElement : Element
    {
        [JsonInclude, JsonPropertyName("shape")] public ConnectorProfileType Shape { get; private set; }
        [JsonInclude, JsonPropertyName("domain")] public Domain Domain { get; private set; }
        [JsonInclude, JsonPropertyName("origin")] public XYZ? Origin { get; private set; }
        [JsonInclude, JsonPropertyName("direction")] internal XYZ? Direction;

        [JsonIgnore] public Transform? CoordinateSystem => Direction == null ? null : new Transform(Direction);
    }

    public class View : Element
    {
        [JsonInclude, JsonPropertyName("hiddenCategories")] internal List<int> HiddenCategories = new();
        [JsonInclude, JsonPropertyName("hiddenElements")] internal List<int> HiddenElements = new();

        [JsonInclude, JsonPropertyName("isTemplate")] public bool IsTemplate { get; private set; }
        [JsonInclude, JsonPropertyName("viewType")] public ViewType ViewType { get; internal set; }
        [JsonInclude, JsonPropertyName("detailLevel")] public ViewDetailLevel DetailLevel { get; set; }
        [JsonInclude, JsonPropertyName("displayStyle")] public DisplayStyle DisplayStyle { get; set; }
        [JsonInclude, JsonPropertyName("annotationsHidden")] public bool AreAnnotationCategoriesHidden { get; set; }

        /// <summary>Имя вида уникально среди видов того же типа, как в Revit.</summary>
        [JsonIgnore]
        public override string Name
        {
            get => NameValue;
            set
            {
                if (Document != null && Document.Elements.OfType<View>().Any(v => v != this && v.ViewType == ViewType && v.NameValue == value))
                    throw new ArgumentException($"Name '{value}' is already in use.");
                NameValue = value;
            }
        }

        public bool GetCategoryHidden(ElementId categoryId) => HiddenCategories.Contains(categoryId.IntegerValue);

        public void HideElements(ICollection<ElementId> elementIds)
        {
            Document!.EnsureModifiable();
            foreach (var id in elementIds)
            {
                if (Document.GetElement(id) == null)
                    throw new ArgumentException($"Element {id} does not exist.");
                if (!HiddenElements.Contains(id.IntegerValue))
                    HiddenElements.Add(id.IntegerValue);
            }
        }

        /// <summary>
        /// The ViewDuplicateOption is ignored and every copy is a plain clone; in Revit the option
        /// decides whether detailing is copied and whether the copy is dependent.
        /// </summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            Document!.EnsureModifiable();
            var copy = Document.CloneElement(this);
            var index = 1;
            while (Document.Elements.OfType<View>().Any(v => v.ViewType == ViewType && v.NameValue == $"{NameValue} Copy {index}"))
                index++;
            copy.NameValue = $"{NameValue} Copy {index}";
            return copy.Id;
        }
    }

    public class ViewPlan : View { }

    public class View3D : View
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            document.EnsureModifiable();
            if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type || type.ViewFamily != ViewFamily.ThreeDimensional)
                throw new ArgumentException("viewFamilyTypeId is not a 3D view family type.");
            var view = new View3D { ViewType = ViewType.ThreeD };
            var index = 1;
            while (document.Elements.OfType<View>().Any(v => v.ViewType == ViewType.ThreeD && v.NameValue == $"{{3D}} {index}"))
                index++;
            view.NameValue = $"{{3D}} {index}";
            document.AddElement(view);
            return view;
        }
    }

    public class ViewFamilyType : Element
    {
        [JsonInclude, JsonPropertyName("viewFamily")] public ViewFamily ViewFamily { get; private set; }
    }

    public class GenericForm : Element { }

    public class Extrusion : GenericForm { }

    public class Blend : GenericForm { }

    public class ImportInstance : Element { }

    public class ReferencePlane : Element { }

    public class SpatialElementCalculationPoint : Element { }

    public class Family : Element
    {
        [JsonIgnore] public Category? FamilyCategory { get; internal set; }

        public ISet<ElementId> GetFamilySymbolIds()
            => new HashSet<ElementId>(Document!.Elements.OfType<FamilySymbol>().Where(s => s.FamilyName == NameValue).Select(s => s.Id));
    }

    public class FamilySymbol : Element
    {
        [JsonInclude, JsonPropertyName("family")] internal string FamilyName = string.Empty;

        [JsonIgnore] public Family? Family => Document!.Elements.OfType<Family>().FirstOrDefault(f => f.NameValue == FamilyName);
    }

    public class FamilyInstance : Element
    {
        [JsonInclude, JsonPropertyName("family")] internal string FamilyName = string.Empty;

        /// <summary>
        /// Matches by family name only, so with several types this gives the first FamilySymbol of
        /// the family; in Revit, Symbol is the instance's own type.
        /// </summary>
        [JsonIgnore] public FamilySymbol? Symbol => Document!.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.FamilyName == FamilyName);
    }

    // === Геометрия ===

    public class Options
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public bool ComputeReferences { get; set; }
    }

    [JsonPolymorphic(TypeDiscriminatorPropertyName = "class")]
    [JsonDerivedType(typeof(Solid), "Solid")]
    [JsonDerivedType(typeof(GeometryInstance), "GeometryInstance")]
    public abstract class GeometryObject
    {
        /// <summary>Уровни детализации, на которых объект виден (пусто — на всех).</summary>
        [JsonInclude, JsonPropertyName("detailLevels")] internal List<ViewDetailLevel> DetailLevels = new();

        internal bool VisibleAt(ViewDetailLevel level)
            => DetailLevels.Count == 0 || level == ViewDetailLevel.Undefined || DetailLevels.Contains(level);
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { _objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Face
    {
        [JsonInclude, JsonPropertyName("material")] public ElementId MaterialElementId { get; private set; } = ElementId.InvalidElementId;
    }

    public class Solid : GeometryObject
    {
        [JsonInclude, JsonPropertyName("volume")] public double Volume { get; private set; }
        [JsonInclude, JsonPropertyName("faces")] public List<Face> Faces { get; private set; } = new();
    }

    public class GeometryInstance : GeometryObject
    {
        [JsonInclude, JsonPropertyName("geometry")] internal List<GeometryObject> Geometry = new();

        public GeometryElement GetInstanceGeometry() => new GeometryElement(Geometry);
    }

    // === Выборка элементов ===

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory _category;
        public ElementCategoryFilter(BuiltInCategory category) { _category = category; }
        internal override bool Passes(Element element) => element.CategoryValue == _category;
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly IList<Type> _types;
        public ElementMulticlassFilter(IList<Type> types) { _types = types; }
        internal override bool Passes(Element element) => _types.Any(t => t.IsInstanceOfType(element));
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly ElementFilter _first;
        private readonly ElementFilter _second;
        public LogicalOrFilter(ElementFilter first, ElementFilter second) { _first = first; _second = second; }
        internal override bool Passes(Element element) => _first.Passes(element) || _second.Passes(element);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new();

        public FilteredElementCollector(Document document) { _document = document; }

        public FilteredElementCollector OfClass(Type type)
        {
            _filters.Add(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            _filters.Add(filter.Passes);
            return this;
        }

        public IList<Element> ToElements() => this.ToList();

        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();

        /// <summary>
        /// With no filter added this enumerates every element; Revit throws an
        /// InvalidOperationException when a collector without any filter is iterated or extracted.
        /// </summary>
        public IEnumerator<Element> GetEnumerator()
            => _document.Elements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // === Таблицы выбора ===

    public class FamilySizeTableColumn
    {
        [JsonInclude, JsonPropertyName("name")] public string Name { get; private set; } = string.Empty;
        [JsonInclude, JsonPropertyName("unitType")] public UnitType UnitType { get; private set; }
        [JsonInclude, JsonPropertyName("displayUnitType")] public DisplayUnitType DisplayUnitType { get; private set; }
    }

    public class FamilySizeTable
    {
        [JsonInclude, JsonPropertyName("columns")] internal List<FamilySizeTableColumn> Columns = new();
        [JsonInclude, JsonPropertyName("rows")] internal List<List<string>> Rows = new();

        [JsonIgnore] public int NumberOfColumns => Columns.Count;
        [JsonIgnore] public int NumberOfRows => Rows.Count;
        public FamilySizeTableColumn GetColumnHeader(int index) => Columns[index];
        public string AsValueString(int row, int column) => Rows[row][column];
    }

    public class FamilySizeTableManager
    {
        private readonly Document _document;

        private FamilySizeTableManager(Document document) { _document = document; }

        /// <summary>Как в Revit: у семейства, где таблиц выбора не было, менеджера нет (null).</summary>
        public static FamilySizeTableManager? GetFamilySizeTableManager(Document document, ElementId familyId)
            => document.Data.SizeTables.Count == 0 ? null : new FamilySizeTableManager(document);

        public ICollection<string> GetAllSizeTableNames() => _document.Data.SizeTables.Keys.ToList();

        public FamilySizeTable GetSizeTable(string name) => _document.Data.SizeTables[name];
    }

    public static class UnitUtils
    {
        // Строка каталога типов — имя единицы без префикса, заглавными буквами (UT_Length → LENGTH)
        public static string GetTypeCatalogString(UnitType unitType) => unitType.ToString().Substring(3).ToUpperInvariant();

        public static string GetTypeCatalogString(DisplayUnitType displayUnitType) => displayUnitType.ToString().Substring(4).ToUpperInvariant();
    }

    public class DocumentPreviewSettings
    {
        private readonly Document _document;

        internal DocumentPreviewSettings(Document document) { _document = document; }

        public ElementId PreviewViewId
        {
            get => new ElementId(_document.Data.PreviewViewId);
            set => _document.Data.PreviewViewId = value.IntegerValue;
        }

        /// <summary>
        /// Empty here, so the flag has no effect; in Revit it forces the preview view to be
        /// regenerated when the document is saved.
        /// </summary>
        public void ForceViewUpdate(bool force) { }
    }
}
