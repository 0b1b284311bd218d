/*
 * Code-behind for the quantity monitor overlay view; the constructor just loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public partial class ToolQuantityMonitorOverlayView : UserControl
    {
        public ToolQuantityMonitorOverlayView()
        {
            InitializeComponent();
        }
    }
}
