using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class ChildReturnOverlayView : UserControl
    {
        public ChildReturnOverlayView()
        {
            InitializeComponent();
        }
    }
}
