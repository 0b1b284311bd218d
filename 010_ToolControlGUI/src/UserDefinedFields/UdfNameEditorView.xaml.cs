using System.Windows.Controls;

namespace ToolControlGUI.UserDefinedFields
{
    /// <summary>
    /// View of UdfNameEditorVM: the name of a user-defined field.
    /// </summary>
    public partial class UdfNameEditorView : UserControl
    {
        public UdfNameEditorView()
        {
            InitializeComponent();
        }
    }
}
