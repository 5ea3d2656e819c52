/*
 * Holds the fixed list of family tools shown in the window and the state of one toast
 * notification. Each tool is wrapped in a ToolItemViewModel bound to the same document. The view
 * model subscribes to every wrapper's Executed event, so each result becomes a toast message and
 * type. The toast properties raise PropertyChanged on every set, and the window listens to this to
 * show and auto-hide the toast.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyTools.Core.Models;
using FamilyTools.Core.Tools;
using FamilyTools.Core.Tools.Export;
using FamilyTools.Core.Tools.Naming;
using FamilyTools.Core.Tools.Parameters;
using FamilyTools.Core.Tools.Preview;

namespace FamilyTools.UI.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private readonly Document _document;
        private string _toastMessage = string.Empty;
        private ToastType _toastType = ToastType.Info;
        private bool _isToastVisible;
        
        public ObservableCollection<ToolItemViewModel> Tools { get; }
        public ObservableCollection<string> Categories { get; }
        public string ToastMessage
        {
            get => _toastMessage;
            set
            {
                _toastMessage = value;
                OnPropertyChanged(nameof(ToastMessage));
            }
        }

        public ToastType ToastType
        {
            get => _toastType;
            set
            {
                _toastType = value;
                OnPropertyChanged(nameof(ToastType));
            }
        }

        public bool IsToastVisible
        {
            get => _isToastVisible;
            // Raises PropertyChanged even when the value is unchanged, so showing a toast while
            // one is already visible still notifies listeners again.
            set
            {
                _isToastVisible = value;
                OnPropertyChanged(nameof(IsToastVisible));
            }
        }

        public MainViewModel(Document document)
        {
            _document = document;
            
            // The order here is the order in which tools appear, both in Tools and in every
            // category subset filtered from it.
            Tools = new ObservableCollection<ToolItemViewModel>
            {
                new ToolItemViewModel(new AddGPParametersTool(), _document),
                new ToolItemViewModel(new RemoveADSKParametersTool(), _document),
                new ToolItemViewModel(new RemoveURLValueTool(), _document),
                new ToolItemViewModel(new SharedParametersTool(), _document),
                new ToolItemViewModel(new Create3DPreviewTool(), _document),
                new ToolItemViewModel(new CreatePlanPreviewTool(), _document),
                new ToolItemViewModel(new ExportFamilySizeTableTool(), _document),
                new ToolItemViewModel(new DefaultFamilyTypeTool(), _document),
                new ToolItemViewModel(new RenameFamilyTool(), _document),
                new ToolItemViewModel(new RenameTypesByDNTool(), _document)
            };
            
            // Holds one entry per distinct category display name; categories with no tool in the
            // list do not appear.
            Categories = new ObservableCollection<string>(Tools.Select(t => t.CategoryDisplayName).Distinct());

            foreach (var tool in Tools)
            {
                // Routes every tool's result to OnToolExecuted.
                tool.Executed += OnToolExecuted;
            }
        }

        /// <summary>
        /// Returns a new collection filtered by display name, so later changes to Tools are not
        /// reflected in it.
        /// </summary>
        public ObservableCollection<ToolItemViewModel> GetToolsByCategory(string categoryName)
        {
            return new ObservableCollection<ToolItemViewModel>(
                Tools.Where(t => t.CategoryDisplayName == categoryName));
        }

        /// <summary>
        /// Message and type are set before visibility because listeners react to the IsToastVisible
        /// change and read ToastType at that moment. If the order were reversed, a Success toast
        /// following an Info toast would get the 3000 ms hide delay instead of 5000 ms.
        /// </summary>
        public void ShowToast(ToastType type, string message)
        {
            ToastMessage = message;
            ToastType = type;
            IsToastVisible = true;
        }

        public void HideToast()
        {
            IsToastVisible = false;
        }

        /// <summary>
        /// Statuses not listed leave the toast unchanged; Cancelled ignores result.Message and
        /// shows a fixed text.
        /// </summary>
        private void OnToolExecuted(object sender, ToolResult result)
        {
            switch (result.Status)
            {
                case ToolResultStatus.Success:
                    ShowToast(ToastType.Success, result.Message);
                    break;
                case ToolResultStatus.NoChanges:
                    ShowToast(ToastType.Info, result.Message);
                    break;
                case ToolResultStatus.Failed:
                    ShowToast(ToastType.Error, result.Message);
                    break;
                case ToolResultStatus.Cancelled:
                    ShowToast(ToastType.Info, "Выполнение отменено");
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
