/*
 * A WPF user control with no logic beyond loading its XAML-defined layout.
 */
namespace ToolControlGUI.MasterTools {
    
    
    /// <summary>
    /// MasterToolMainEditorView
    /// </summary>
    public partial class MasterToolMainEditorView : System.Windows.Controls.UserControl {
        
        public MasterToolMainEditorView() {
            // Named elements from the XAML are not set until this call has run.
            InitializeComponent();
        }
    }
}
