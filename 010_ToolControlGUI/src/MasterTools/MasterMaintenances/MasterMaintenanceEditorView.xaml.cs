/*
 * Code-behind for the master maintenance editor view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.MasterMaintenances
{
    /// <summary>
    /// Interaction logic for MasterMaintenanceEditorView.xaml
    /// </summary>
    public partial class MasterMaintenanceEditorView : UserControl
    {
        public MasterMaintenanceEditorView()
        {
            InitializeComponent();
        }
    }
}
