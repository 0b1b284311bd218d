using System.Windows.Controls;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public partial class DiagnosticsButtonDialogView : UserControl
    {
        public DiagnosticsButtonDialogView()
        {
            InitializeComponent();
        }
    }
}
