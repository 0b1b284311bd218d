/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Locations.AuditTypes
{
    /// <summary>
    /// Interaction logic for AuditTypeInfoEditorView.xaml
    /// </summary>
    public partial class AuditTypeInfoEditorView : UserControl
    {
        public AuditTypeInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
