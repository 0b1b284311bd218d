/*
 * Code-behind for the verification info editor control; its constructor only loads the layout
 * defined in XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Verifications
{
    /// <summary>
    /// Interaction logic for VerificationInfoEditorView.xaml
    /// </summary>
    public partial class VerificationInfoEditorView : UserControl
    {
        public VerificationInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
