namespace FamiliesInfo.UI.Views
{
    using System;
    using System.Windows;
    using FamiliesInfo.UI.ViewModels;

    /// <summary>
    /// Main plugin window.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(IServiceProvider services)
        {
            InitializeComponent();
            // The view model is created here and disposed in OnClosed if it implements
            // IDisposable.
            DataContext = new MainViewModel(services);
        }

        /// <summary>
        /// Handles drag-over events for the file list to show proper cursor.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled stops later handlers from resetting the Effects chosen
            // above.
            e.Handled = true;
        }

        /// <summary>
        /// Handles drop events for the file list to add dropped files.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            var droppedItems = (string[])e.Data.GetData(DataFormats.FileDrop);
            var viewModel = DataContext as MainViewModel;
            
            if (viewModel == null)
                return;

            // Folders are expanded through GetFamilyFiles. Other items are kept only when they end
            // in ".rfa", compared case-insensitively; everything else is dropped silently.
            foreach (var item in droppedItems)
            {
                if (System.IO.Directory.Exists(item))
                {
                    // Handle folder drop
                    try
                    {
                        // If enumeration fails partway, only this folder stops; files already
                        // added from it stay in the list.
                        foreach (var file in MainViewModel.GetFamilyFiles(item))
                        {
                            viewModel.AddDroppedFile(file);
                        }
                    }
                    catch
                    {
                        // Ignore access errors
                    }
                }
                else if (item.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase))
                {
                    // Handle file drop
                    viewModel.AddDroppedFile(item);
                }
            }
            
            // Force refresh filter after drop
            viewModel.RefreshAfterDrop();
        }

        protected override void OnClosed(EventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
            base.OnClosed(e);
        }
    }
}
