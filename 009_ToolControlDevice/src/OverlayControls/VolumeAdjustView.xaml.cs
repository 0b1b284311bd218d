using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class VolumeAdjustView : UserControl
    {
        public VolumeAdjustView()
        {
            InitializeComponent();
        }
    }
}
