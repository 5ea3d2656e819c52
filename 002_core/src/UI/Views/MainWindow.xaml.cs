/*
 * Main tool window that acts as its own DataContext. It splits the view model's tools into four
 * category collections by display label and re-publishes the view model's toast properties so
 * bindings on the window can see them. When the toast becomes visible with a non-error type, a
 * delay starts, and only the most recent timer may hide the toast. Error toasts stay until the
 * close handler runs. The view model subscription is removed when the window closes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyTools.Core.Models;
using FamilyTools.Core.Tools;
using FamilyTools.UI.ViewModels;

namespace FamilyTools.UI.Views
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private readonly MainViewModel _viewModel;
        private System.Threading.Tasks.Task _hideTask;

        public ObservableCollection<ToolItemViewModel> ParametersTools { get; }
        public ObservableCollection<ToolItemViewModel> PreviewTools { get; }
        public ObservableCollection<ToolItemViewModel> ExportTools { get; }
        public ObservableCollection<ToolItemViewModel> NamingTools { get; }
        
        /// <summary>
        /// No PropertyChanged is raised for these flags; they reflect the collection counts at the
        /// moment bindings read them.
        /// </summary>
        public bool ParametersVisible => ParametersTools.Count > 0;
        public bool PreviewVisible => PreviewTools.Count > 0;
        public bool ExportVisible => ExportTools.Count > 0;
        public bool NamingVisible => NamingTools.Count > 0;
        
        public bool IsToastVisible => _viewModel.IsToastVisible;
        public string ToastMessage => _viewModel.ToastMessage;
        public ToastType ToastType => _viewModel.ToastType;

        public MainWindow(Document document)
        {
            _viewModel = new MainViewModel(document);
            // The view model and collections are assigned before InitializeComponent, so bindings
            // created from the XAML find them already set even though these properties raise no
            // change notification.
            this.DataContext = this;

            // These filters compare against the exact labels from ToolItemViewModel; tools
            // labelled 'Видимость' or 'Другое' fall into none of the four collections.
            ParametersTools = new ObservableCollection<ToolItemViewModel>(
                _viewModel.Tools.Where(t => t.CategoryDisplayName == "Параметры"));
            PreviewTools = new ObservableCollection<ToolItemViewModel>(
                _viewModel.Tools.Where(t => t.CategoryDisplayName == "Превью"));
            ExportTools = new ObservableCollection<ToolItemViewModel>(
                _viewModel.Tools.Where(t => t.CategoryDisplayName == "Экспорт"));
            NamingTools = new ObservableCollection<ToolItemViewModel>(
                _viewModel.Tools.Where(t => t.CategoryDisplayName == "Наименование"));
            
            InitializeComponent();
            _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only toast properties are relayed, each re-raised under the same name because the
            // window's properties share the view model's names.
            if (e.PropertyName == nameof(MainViewModel.IsToastVisible) ||
                e.PropertyName == nameof(MainViewModel.ToastMessage) ||
                e.PropertyName == nameof(MainViewModel.ToastType))
            {
                OnPropertyChanged(e.PropertyName);
                
                if (e.PropertyName == nameof(MainViewModel.IsToastVisible) && 
                    _viewModel.IsToastVisible &&
                    _viewModel.ToastType != ToastType.Error)
                {
                    // Success toasts hide after 5000 ms and other non-error ones, such as Info,
                    // after 3000 ms; Error is never scheduled.
                    var hideDelayMs = _viewModel.ToastType == ToastType.Success ? 5000 : 3000;
                    ScheduleToastAutoHide(hideDelayMs);
                }
            }
        }

        private async void ScheduleToastAutoHide(int delayMs)
        {
            // Each call replaces _hideTask with its own delay, and after the await the hide runs
            // only if no newer call has replaced it. Example: with a Success toast at 0 ms and an
            // Info toast at 1000 ms, the first timer ends at 5000 ms, finds a newer task and does
            // nothing, and the second hides the toast at 4000 ms.
            var thisTask = System.Threading.Tasks.Task.Delay(delayMs);
            _hideTask = thisTask;
            await thisTask;
            
            // Ошибка висит до закрытия: таймер прежнего уведомления её не скрывает
            if (_hideTask == thisTask && _viewModel.ToastType != ToastType.Error)
            {
                this.Dispatcher.Invoke(() =>
                {
                    _viewModel.HideToast();
                    OnPropertyChanged(nameof(IsToastVisible));
                });
            }
        }

        /// <summary>
        /// Error toasts start no timer, so they are hidden through this handler.
        /// </summary>
        private void OnToastCloseRequested(object sender, RoutedEventArgs e)
        {
            _viewModel.HideToast();
            OnPropertyChanged(nameof(IsToastVisible));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaches from the view model so its later property changes are no longer relayed to
            // this window.
            _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
            base.OnClosed(e);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
