using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// View of SystemObjectsEditorVM: one button per system object editor.
    /// </summary>
    public partial class SystemObjectsEditorView : UserControl
    {
        public SystemObjectsEditorView()
        {
            InitializeComponent();
        }
    }
}
