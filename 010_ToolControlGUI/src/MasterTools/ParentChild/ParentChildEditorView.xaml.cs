using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public partial class ParentChildEditorView : UserControl
    {
        public ParentChildEditorView()
        {
            InitializeComponent();
        }
    }
}
