/*
 * Code-behind for a closable notification control: the close click handler only raises
 * CloseRequested and leaves the hiding to whoever subscribes.
 */
using System.Windows;
using System.Windows.Controls;

namespace FamilyTools.UI.Components
{
    public partial class Toast : UserControl
    {
        public event RoutedEventHandler CloseRequested;

        public Toast()
        {
            InitializeComponent();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, e);
        }
    }
}
