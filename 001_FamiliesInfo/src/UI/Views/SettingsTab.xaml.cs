namespace FamiliesInfo.UI.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Вкладка "Настройки" в MainWindow.
    /// Редактирование правил проверки.
    /// </summary>
    public partial class SettingsTab : UserControl
    {
        public SettingsTab()
        {
            // Only loads the markup; this class adds no behaviour of its own.
            InitializeComponent();
        }
    }
}
