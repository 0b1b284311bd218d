using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class KitInspectionSelectorView : UserControl
    {
        public KitInspectionSelectorView()
        {
            InitializeComponent();
        }
    }
}
