using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class AboutOverlayView : UserControl
    {
        public AboutOverlayView()
        {
            InitializeComponent();
        }
    }
}
