/*
 * Adapts one IFamilyTool for WPF binding. It exposes the tool's name, description and category,
 * maps the category to a display label, and provides a command that runs the tool against the
 * stored document. The command reports every outcome, including exceptions, through the owner's
 * Executed event, which MainViewModel turns into a toast.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyTools.Core.Models;
using FamilyTools.Core.Tools;

namespace FamilyTools.UI.ViewModels
{
    public class ToolItemViewModel
    {
        private readonly IFamilyTool _tool;
        private readonly Document _document;
        public event EventHandler<ToolResult> Executed;

        public string Name => _tool.Name;
        public string Description => _tool.Description;
        public ToolCategory Category => _tool.Category;
        public string CategoryDisplayName => GetCategoryDisplayName(_tool.Category);
        public System.Windows.Input.ICommand ExecuteCommand { get; }

        public ToolItemViewModel(IFamilyTool tool, Document document)
        {
            _tool = tool ?? throw new ArgumentNullException(nameof(tool));
            // Both arguments are checked here, so the command never runs with a null tool or
            // document.
            _document = document ?? throw new ArgumentNullException(nameof(document));
            ExecuteCommand = new ToolExecuteCommand(_tool, _document, this);
        }

        /// <summary>
        /// MainWindow matches these labels as literal strings, so changing one here empties that
        /// group's collection there. Unlisted categories map to 'Другое'.
        /// </summary>
        private static string GetCategoryDisplayName(ToolCategory category)
        {
            switch (category)
            {
                case ToolCategory.Parameters:
                    return "Параметры";
                case ToolCategory.Preview:
                    return "Превью";
                case ToolCategory.Export:
                    return "Экспорт";
                case ToolCategory.Naming:
                    return "Наименование";
                case ToolCategory.Visibility:
                    return "Видимость";
                default:
                    return "Другое";
            }
        }

        private class ToolExecuteCommand : System.Windows.Input.ICommand
        {
            private readonly IFamilyTool _tool;
            private readonly Document _document;
            private readonly ToolItemViewModel _owner;

            public ToolExecuteCommand(IFamilyTool tool, Document document, ToolItemViewModel owner)
            {
                _tool = tool;
                _document = document;
                _owner = owner;
            }

            /// <summary>
            /// Forwards to CommandManager.RequerySuggested, so WPF re-checks CanExecute on its own
            /// requery triggers; this class never raises the event itself.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add => System.Windows.Input.CommandManager.RequerySuggested += value;
                remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter)
            {
                return _tool.CanExecute(_document);
            }

            /// <summary>
            /// The catch covers IFamilyTool implementations that throw instead of returning a
            /// Failure; either way Executed receives a result, with the owner as the sender.
            /// </summary>
            public void Execute(object parameter)
            {
                try
                {
                    var result = _tool.Execute(_document);
                    _owner.Executed?.Invoke(_owner, result);
                }
                catch (Exception ex)
                {
                    var result = ToolResult.Failure("Ошибка: " + ex.Message);
                    _owner.Executed?.Invoke(_owner, result);
                }
            }
        }
    }
}
