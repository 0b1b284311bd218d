using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Units
{
    public partial class UnitsMainEditorView : UserControl
    {
        public UnitsMainEditorView()
        {
            InitializeComponent();
        }
    }
}
