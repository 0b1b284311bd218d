using System.Windows.Controls;

namespace ToolControlGUI.Tools.Pockets
{
    public partial class ToleranceEditView : UserControl
    {
        public ToleranceEditView()
        {
            InitializeComponent();
        }
    }
}
