/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout and adds
 * no logic.
 */
using System.Windows.Controls;
using GuiShared;

namespace ToolControlGUI.MasterTools.MaintenanceTypes
{
    public partial class MaintenanceTypeMainEditorView : UserControl
    {
        public MaintenanceTypeMainEditorView()
        {
            InitializeComponent();
        }
    }
}
