using System.Windows.Controls;
using FamilyTools.UI;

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
