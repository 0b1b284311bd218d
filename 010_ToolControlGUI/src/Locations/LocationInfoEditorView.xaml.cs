using System.Windows.Controls;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// View of LocationInfoEditorVM: the location's record, home, template, responsible employee, tag and device.
    /// </summary>
    public partial class LocationInfoEditorView : UserControl
    {
        public LocationInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
