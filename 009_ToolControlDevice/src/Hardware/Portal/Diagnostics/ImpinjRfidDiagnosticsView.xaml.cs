using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Portal.Diagnostics
{
    public partial class ImpinjRfidDiagnosticsView : UserControl
    {
        public ImpinjRfidDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
