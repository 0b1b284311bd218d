using System.Windows.Controls;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    public partial class WebCameraDiagnosticsView : UserControl
    {
        public WebCameraDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
