using System.Windows.Controls;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public partial class BatteryDetailsOverlayView : UserControl
    {
        public BatteryDetailsOverlayView()
        {
            InitializeComponent();
        }
    }
}
