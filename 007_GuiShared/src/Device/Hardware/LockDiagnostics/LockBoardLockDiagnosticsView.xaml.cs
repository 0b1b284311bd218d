using System.Windows.Controls;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public partial class LockBoardLockDiagnosticsView : UserControl
    {
        public LockBoardLockDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
