/*
 * Hosts a settings view model as the window's data context and closes when that view model raises
 * CloseRequested, so the view model can end the dialog without holding a reference to the window.
 */
namespace FamiliesInfo.UI.Views
{
    using System;
    using System.Windows;
    using FamiliesInfo.UI.ViewModels;

    /// <summary>
    /// Окно настроек плагина.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly SettingsViewModel _viewModel;

        public SettingsWindow(SettingsViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            DataContext = _viewModel;

            _viewModel.CloseRequested += OnCloseRequested;
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing keeps the closed window from staying reachable through the view
            // model's event if the view model lives longer.
            _viewModel.CloseRequested -= OnCloseRequested;
            base.OnClosed(e);
        }
    }
}
