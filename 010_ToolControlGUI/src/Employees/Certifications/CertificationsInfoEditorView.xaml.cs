/*
 * Code-behind for a WPF user control; its constructor just loads the XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Certifications
{
    /// <summary>
    /// Interaction logic for CertificationsInfoEditorView.xaml
    /// </summary>
    public partial class CertificationsInfoEditorView : UserControl
    {
        public CertificationsInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
