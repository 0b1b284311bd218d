using System.Windows.Controls;

namespace ToolControlGUI.Tools.StatusTypes
{
    public partial class StatusTypeMainEditorView : UserControl
    {
        public StatusTypeMainEditorView()
        {
            InitializeComponent();
        }
    }
}
