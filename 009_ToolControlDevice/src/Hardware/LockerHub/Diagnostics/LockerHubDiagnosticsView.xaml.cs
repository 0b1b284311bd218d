using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    public partial class LockerHubDiagnosticsView : UserControl
    {
        public LockerHubDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
