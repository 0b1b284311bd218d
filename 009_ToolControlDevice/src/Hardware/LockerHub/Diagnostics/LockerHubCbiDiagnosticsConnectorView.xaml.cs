using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    public partial class LockerHubCbiDiagnosticsConnectorView : UserControl
    {
        public LockerHubCbiDiagnosticsConnectorView()
        {
            InitializeComponent();
        }
    }
}
