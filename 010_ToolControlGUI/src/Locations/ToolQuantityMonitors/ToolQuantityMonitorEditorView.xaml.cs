/*
 * Code-behind for the quantity monitor editor view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public partial class ToolQuantityMonitorEditorView : UserControl
    {
        public ToolQuantityMonitorEditorView()
        {
            InitializeComponent();
        }
    }
}
