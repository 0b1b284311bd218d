using System.Windows.Controls;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// View of LocationAuditTypesEditorVM: the audit types a location uses, own and inherited.
    /// </summary>
    public partial class LocationAuditTypesEditorView : UserControl
    {
        public LocationAuditTypesEditorView()
        {
            InitializeComponent();
        }
    }
}
