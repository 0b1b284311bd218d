using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolMaintenances
{
    public partial class ToolMaintenanceOverlayView : UserControl
    {
        public ToolMaintenanceOverlayView()
        {
            InitializeComponent();
        }
    }
}
