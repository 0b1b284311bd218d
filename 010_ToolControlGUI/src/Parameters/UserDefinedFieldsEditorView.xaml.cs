using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of UserDefinedFieldsEditorVM: the titles of the two custom tool fields.
    /// </summary>
    public partial class UserDefinedFieldsEditorView : UserControl
    {
        public UserDefinedFieldsEditorView()
        {
            InitializeComponent();
        }
    }
}
