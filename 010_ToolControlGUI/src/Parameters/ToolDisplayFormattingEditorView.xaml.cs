using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of ToolDisplayFormattingEditorVM: how tools are shown, in the simple or the advanced form.
    /// </summary>
    public partial class ToolDisplayFormattingEditorView : UserControl
    {
        public ToolDisplayFormattingEditorView()
        {
            InitializeComponent();
        }
    }
}
