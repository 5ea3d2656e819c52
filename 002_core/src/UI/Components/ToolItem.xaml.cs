/*
 * Code-behind for a tool entry control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FamilyTools.UI.Components
{
    public partial class ToolItem : UserControl
    {
        public ToolItem()
        {
            InitializeComponent();
        }
    }
}
