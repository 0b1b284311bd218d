using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public partial class PortalDiagnosticsView : UserControl
    {
        public PortalDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
