using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of AuthenticationEditorVM: the authentication mode, the credentials that confirm it and the user domains.
    /// </summary>
    public partial class AuthenticationEditorView : UserControl
    {
        public AuthenticationEditorView()
        {
            InitializeComponent();
        }
    }
}
