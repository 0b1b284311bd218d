/*
 * Code-behind for the main certification editor's WPF user control; its constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Certifications
{
    /// <summary>
    /// Interaction logic for CertificationsMainEditorView.xaml
    /// </summary>
    public partial class CertificationsMainEditorView : UserControl
    {
        public CertificationsMainEditorView()
        {
            InitializeComponent();
        }
    }
}
