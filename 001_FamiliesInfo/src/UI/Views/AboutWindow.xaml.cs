/*
 * Shows the plugin's About dialog. The constructor writes the version constant into the window,
 * and its buttons show a placeholder message, save a rules reference workbook to a path chosen in
 * a save dialog, or close the window.
 */
namespace FamiliesInfo.UI.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using Microsoft.Win32;

    /// <summary>
    /// Окно "О программе".
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// The constructor displays this as v1.2.0, so changing it changes the version the window
        /// shows.
        /// </summary>
        public const string PluginVersion = "1.2.0";

        public AboutWindow()
        {
            InitializeComponent();
            VersionText.Text = $"v{PluginVersion}";
        }

        private void OpenInstructions_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Инструкция находится в разработке.\n\n" +
                "Она будет доступна в следующих версиях плагина.",
                "Инструкция",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void ExportReference_Click(object sender, RoutedEventArgs e)
        {
            // The suggested file name embeds today's date as year-month-day, so exports made on
            // different days get different default names.
            var dialog = new SaveFileDialog
            {
                Title = "Сохранить справочник правил",
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FileName = $"Справочник_правил_{DateTime.Now:yyyy-MM-dd}.xlsx"
            };

            // ShowDialog returns a nullable bool, so comparing with true skips the export both on
            // cancel and when no result is set.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var exporter = new FamiliesInfo.Export.RulesReferenceExporter();
                    exporter.Export(dialog.FileName);
                    MessageBox.Show(
                        "Справочник сохранён",
                        "Успех",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    // Export failures are reported with the exception message, and the window
                    // stays open.
                    MessageBox.Show(
                        $"Ошибка: {ex.Message}",
                        "Ошибка",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
