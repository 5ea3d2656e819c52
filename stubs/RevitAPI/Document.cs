// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): документ семейства,
// его файл (собственный JSON заглушки), открытие, сохранение и транзакции.
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Autodesk.Revit.DB
{
    /// <summary>Содержимое файла семейства.</summary>
    internal class FamilyFile
    {
        public string Version { get; set; } = "2024";
        public bool IsFamily { get; set; } = true;
        public BuiltInCategory Category { get; set; } = BuiltInCategory.INVALID;
        public string? CategoryName { get; set; }
        public List<string> SubCategories { get; set; } = new();
        /// <summary>Параметры самого семейства (OwnerFamily): основа, тип детали…</summary>
        public List<Parameter> FamilyParameters { get; set; } = new();
        public List<FamilyParameter> Parameters { get; set; } = new();
        public List<FamilyType> Types { get; set; } = new();
        public string? CurrentType { get; set; }
        public List<Element> Elements { get; set; } = new();
        public Dictionary<string, FamilySizeTable> SizeTables { get; set; } = new();
        public int PreviewViewId { get; set; } = -1;

        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            Converters = { new JsonStringEnumConverter() }
        };

        internal static FamilyFile Read(string path)
            => JsonSerializer.Deserialize<FamilyFile>(File.ReadAllText(path), Json)
               ?? throw new InvalidDataException($"Empty family file: {path}");
    }

    public class Document
    {
        private FamilyFile _data;
        private int _openTransactions;

        internal Document(Autodesk.Revit.ApplicationServices.Application application, string path, FamilyFile data)
        {
            Application = application;
            PathName = path;
            _data = data;
            Attach();
        }

        internal FamilyFile Data => _data;
        internal List<Element> Elements => _data.Elements;

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public string PathName { get; private set; }
        public string Title => Path.GetFileNameWithoutExtension(PathName);
        public bool IsFamilyDocument => _data.IsFamily;
        public bool IsWorkshared => false;
        public bool IsValidObject { get; private set; } = true;
        public FamilyManager? FamilyManager => IsFamilyDocument ? new FamilyManager(this) : null;

        public Family? OwnerFamily { get; private set; }

        public Element? GetElement(ElementId id) => Elements.FirstOrDefault(e => e.IdValue == id.IntegerValue);

        /// <summary>
        /// Only the given id is removed and returned, while Revit's Delete also removes the
        /// elements that depend on it and returns their ids too.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            EnsureModifiable();
            var element = GetElement(id) ?? throw new ArgumentException($"Element {id} does not exist.");
            Elements.Remove(element);
            return new List<ElementId> { id };
        }

        public DocumentPreviewSettings GetDocumentPreviewSettings() => new DocumentPreviewSettings(this);

        public void SaveAs(string filepath)
        {
            if (File.Exists(filepath))
                throw new InvalidOperationException($"File already exists: {filepath}");
            File.WriteAllText(filepath, JsonSerializer.Serialize(_data, FamilyFile.Json));
            PathName = filepath;
        }

        /// <summary>
        /// saveModified is ignored and nothing is written, so the document is only marked invalid,
        /// while Revit saves a modified document when the argument is true.
        /// </summary>
        public bool Close(bool saveModified)
        {
            IsValidObject = false;
            return true;
        }

        // === Внутреннее устройство заглушки ===

        internal void EnsureModifiable()
        {
            // Revit signals this with ModificationOutsideTransactionException, while this stub
            // throws System.InvalidOperationException.
            if (_openTransactions == 0)
                throw new InvalidOperationException("Attempt to modify the model outside of transaction.");
        }

        internal void AddElement(Element element)
        {
            element.IdValue = Elements.Count == 0 ? 100 : Math.Max(100, Elements.Max(e => e.IdValue) + 1);
            element.Document = this;
            Elements.Add(element);
        }

        internal Element CloneElement(Element element)
        {
            var copy = JsonSerializer.Deserialize<Element>(JsonSerializer.Serialize(element, FamilyFile.Json), FamilyFile.Json)!;
            AddElement(copy);
            return copy;
        }

        internal string BeginTransaction()
        {
            _openTransactions++;
            return Snapshot();
        }

        internal void EndTransaction(string? restoreFrom)
        {
            _openTransactions--;
            if (restoreFrom != null)
                Restore(restoreFrom);
        }

        internal string Snapshot() => JsonSerializer.Serialize(_data, FamilyFile.Json);

        /// <summary>Возвращает документ к снимку, сохраняя те же объекты элементов, параметров и типов.</summary>
        internal void Restore(string snapshot)
        {
            var restored = JsonSerializer.Deserialize<FamilyFile>(snapshot, FamilyFile.Json)!;
            restored.Elements = Keep(restored.Elements, _data.Elements, e => e.IdValue);
            restored.Parameters = Keep(restored.Parameters, _data.Parameters, p => p.Key);
            restored.Types = Keep(restored.Types, _data.Types, t => t.Key);
            _data = restored;
            Attach();
        }

        private static List<T> Keep<T>(List<T> restored, List<T> current, Func<T, int> key) where T : class
        {
            var byKey = current.GroupBy(key).ToDictionary(g => g.Key, g => g.First());
            return restored.Select(item =>
            {
                if (!byKey.TryGetValue(key(item), out var existing) || existing.GetType() != item.GetType())
                    return item;
                for (var type = item.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        field.SetValue(existing, field.GetValue(item));
                return existing;
            }).ToList();
        }

        private void Attach()
        {
            var nextId = 100;
            foreach (var element in Elements)
                nextId = Math.Max(nextId, element.IdValue + 1);
            foreach (var element in Elements)
            {
                element.Document = this;
                if (element.IdValue == 0)
                    element.IdValue = nextId++;
            }
            var nextKey = _data.Parameters.Select(p => p.Key).Concat(_data.Types.Select(t => t.Key)).DefaultIfEmpty(0).Max() + 1;
            foreach (var parameter in _data.Parameters.Where(p => p.Key == 0))
                parameter.Key = nextKey++;
            foreach (var type in _data.Types.Where(t => t.Key == 0))
                type.Key = nextKey++;

            var category = new Category(_data.Category, _data.CategoryName ?? _data.Category.ToString(),
                _data.SubCategories.Select(name => new Category(_data.Category, name)));
            OwnerFamily = new Family { IdValue = 1, NameValue = Title, Document = this, FamilyCategory = category };
            OwnerFamily.Parameters.AddRange(_data.FamilyParameters);
        }
    }

    public class ModelPath
    {
        internal ModelPath(string path) { UserVisiblePath = path; }
        internal string UserVisiblePath { get; }
    }

    public static class ModelPathUtils
    {
        public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new ModelPath(path);
    }

    public class OpenOptions
    {
        public DetachFromCentralOption DetachFromCentralOption { get; set; }
        public bool Audit { get; set; }
    }

    public class BasicFileInfo
    {
        private BasicFileInfo(string format) { Format = format; }

        public string Format { get; }
        public string SavedInVersion => "Autodesk Revit " + Format;

        public static BasicFileInfo Extract(string file) => new BasicFileInfo(FamilyFile.Read(file).Version);
    }

    public class Transaction : IDisposable
    {
        private readonly Document _document;
        private string? _snapshot;

        /// <summary>
        /// The name is ignored here, while Revit shows it in the undo list.
        /// </summary>
        public Transaction(Document document, string name) { _document = document; }

        /// <summary>
        /// A second transaction starts even while one is open, because the open count only grows,
        /// while Revit refuses to start another transaction in the same document.
        /// </summary>
        public void Start() => _snapshot = _document.BeginTransaction();

        /// <summary>
        /// Commit and RollBack return nothing here, while in Revit they return a TransactionStatus.
        /// </summary>
        public void Commit() => Finish(false);

        public void RollBack() => Finish(true);

        public void Dispose()
        {
            if (_snapshot != null)
                Finish(true);
        }

        private void Finish(bool rollBack)
        {
            if (_snapshot == null)
                throw new InvalidOperationException("Transaction has not been started.");
            _document.EndTransaction(rollBack ? _snapshot : null);
            _snapshot = null;
        }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document _document;
        private string? _snapshot;

        public TransactionGroup(Document document, string name) { _document = document; }

        // Группа сама не открывает изменения: она только помнит документ для отката
        public void Start() => _snapshot = _document.Snapshot();

        public void Assimilate() => _snapshot = null;

        public void Dispose()
        {
            if (_snapshot != null)
                _document.Restore(_snapshot);
            _snapshot = null;
        }
    }
}
