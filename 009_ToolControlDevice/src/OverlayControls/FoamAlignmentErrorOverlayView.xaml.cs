using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class FoamAlignmentErrorOverlayView : UserControl
    {
        public FoamAlignmentErrorOverlayView()
        {
            InitializeComponent();
        }
    }
}
