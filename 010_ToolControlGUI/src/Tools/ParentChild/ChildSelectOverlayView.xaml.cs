using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class ChildSelectOverlayView : UserControl
    {
        public ChildSelectOverlayView()
        {
            InitializeComponent();
        }
    }
}
