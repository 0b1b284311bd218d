/*
 * Code-behind for a WPF user control whose constructor just loads the layout declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Locations.WorkLocations
{
    /// <summary>
    /// Interaction logic for WorkOrderWhiteListManagerView.xaml
    /// </summary>
    public partial class WorkOrderWhiteListManagerView : UserControl
    {
        public WorkOrderWhiteListManagerView()
        {
            // InitializeComponent is generated from the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
