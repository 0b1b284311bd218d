/*
 * Code-behind for a WPF user control whose constructor builds its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Certifications
{
    public partial class AbstractCertificationRelationshipEditorView : UserControl
    {
        public AbstractCertificationRelationshipEditorView()
        {
            InitializeComponent();
        }
    }
}
