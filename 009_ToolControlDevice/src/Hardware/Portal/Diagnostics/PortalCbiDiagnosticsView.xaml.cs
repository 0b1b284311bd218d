using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public partial class PortalCbiDiagnosticsView : UserControl
    {
        public PortalCbiDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
