using System.Windows.Controls;

namespace ToolControlGUI.PersonalTools
{
    public partial class PersonalToolsEditorView : UserControl
    {
        public PersonalToolsEditorView()
        {
            InitializeComponent();
        }
    }
}
