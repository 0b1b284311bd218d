using System.Windows.Controls;

namespace GuiShared.Device.Hardware.Mocks
{
    public partial class BatterySystemSimulatorView : UserControl
    {
        public BatterySystemSimulatorView()
        {
            InitializeComponent();
        }
    }
}
