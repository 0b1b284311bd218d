/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.Certifications
{
    /// <summary>
    /// Interaction logic for AbstractCertificationRelationshipsDisplayView.xaml
    /// </summary>
    public partial class AbstractCertificationRelationshipsDisplayView : UserControl
    {
        public AbstractCertificationRelationshipsDisplayView()
        {
            InitializeComponent();
        }
    }
}
