using System.Windows.Controls;

namespace ToolControlGUI.Tools.IssuedTools
{
    public partial class IssuedToolEditView : UserControl
    {
        public IssuedToolEditView()
        {
            InitializeComponent();
        }
    }
}
