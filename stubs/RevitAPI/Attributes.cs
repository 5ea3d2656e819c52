// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): атрибуты внешней команды.
namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Revit also defines a ReadOnly mode; this stub has only Manual.
    /// </summary>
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
