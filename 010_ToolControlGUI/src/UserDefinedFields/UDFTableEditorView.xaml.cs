/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.UserDefinedFields {
    public partial class UdfTableEditorView : UserControl {
        public UdfTableEditorView() {
            InitializeComponent();
        }
    }
}
