using System.Windows.Controls;

namespace ToolControlGUI.Printer
{
    /// <summary>
    /// View of PrintersEditorVM: the printer of each kind this program uses, with edit, clear and test.
    /// </summary>
    public partial class PrintersEditorView : UserControl
    {
        public PrintersEditorView()
        {
            InitializeComponent();
        }
    }
}
