// Заглушка Revit API (Revit — хост-программа, здесь не пересобирается): интерфейс Revit.
// Диалоги пишут в консоль и читают выбор из стандартного ввода; ExternalEvent выполняется сразу.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0 }

    public class ElementSet { }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class UIApplication
    {
        /// <param name="activeDocument">Активный документ или null, если ничего не открыто.</param>
        public UIApplication(Autodesk.Revit.ApplicationServices.Application application, Document? activeDocument)
        {
            Application = application;
            ActiveUIDocument = activeDocument == null ? null : new UIDocument(activeDocument);
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument? ActiveUIDocument { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }

    public enum TaskDialogResult { Cancel = 2, CommandLink1 = 1001, CommandLink2 = 1002 }

    public class TaskDialog
    {
        private readonly string _title;
        private readonly List<(TaskDialogCommandLinkId Id, string Text)> _links = new();

        public TaskDialog(string title) { _title = title; }

        public string MainInstruction { get; set; } = string.Empty;
        public string MainContent { get; set; } = string.Empty;

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links.Add((id, mainContent));

        /// <summary>Пишет текст и варианты; номер варианта читается из стандартного ввода (конец ввода — отмена).</summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine($"[{_title}] {MainInstruction}");
            if (MainContent.Length > 0)
                Console.WriteLine(MainContent);
            // With no command links this returns Cancel at once, while Revit shows a Close button
            // by default and returns Close.
            if (_links.Count == 0)
                return TaskDialogResult.Cancel;
            for (var i = 0; i < _links.Count; i++)
                Console.WriteLine($"  {i + 1}. {_links[i].Text}");
            var answer = Console.In.ReadLine();
            return int.TryParse(answer?.Trim(), out var number) && number >= 1 && number <= _links.Count
                ? (TaskDialogResult)(int)_links[number - 1].Id
                : TaskDialogResult.Cancel;
        }

        public static void Show(string title, string mainInstruction) => Console.WriteLine($"[{title}] {mainInstruction}");
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>Здесь нет цикла простоя Revit: Raise вызывает обработчик сразу.</summary>
    public class ExternalEvent : IDisposable
    {
        private IExternalEventHandler? _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        /// <summary>
        /// The handler receives null in place of the UIApplication that Revit passes, and no
        /// ExternalEventRequest is returned.
        /// </summary>
        public void Raise() => _handler?.Execute(null!);

        public void Dispose() => _handler = null;
    }
}
