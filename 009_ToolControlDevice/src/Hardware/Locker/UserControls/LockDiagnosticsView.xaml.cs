using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public partial class LockDiagnosticsView : UserControl
    {
        public LockDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
