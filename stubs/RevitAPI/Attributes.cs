// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): атрибуты внешней команды.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

// Пространства имён, которые проект подключает директивами using
namespace Autodesk.Revit.DB.Mechanical { internal static class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Plumbing { internal static class NamespaceMarker { } }
namespace Autodesk.Revit.DB.Electrical { internal static class NamespaceMarker { } }
