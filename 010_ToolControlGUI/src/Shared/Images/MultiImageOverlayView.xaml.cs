using System.Windows.Controls;

namespace ToolControlGUI.Shared.Images
{
    public partial class MultiImageOverlayView : UserControl
    {
        public MultiImageOverlayView()
        {
            InitializeComponent();
        }
    }
}
