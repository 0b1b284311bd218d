using System.Windows.Controls;

namespace ToolControlGUI.Tools.ParentChild
{
    public partial class ParentLocationInspectionOverlayView : UserControl
    {
        public ParentLocationInspectionOverlayView()
        {
            InitializeComponent();
        }
    }
}
