using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Diagnostics
{
    public partial class RotaryTambourDiagnosticsView : UserControl
    {
        public RotaryTambourDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
