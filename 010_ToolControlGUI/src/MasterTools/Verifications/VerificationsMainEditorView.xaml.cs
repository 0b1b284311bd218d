/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools.Verifications
{
    public partial class VerificationsMainEditorView : UserControl
    {
        public VerificationsMainEditorView()
        {
            InitializeComponent();
        }
    }
}
