using System.Windows.Controls;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public partial class LockCycleTestView : UserControl
    {
        public LockCycleTestView()
        {
            InitializeComponent();
        }
    }
}
