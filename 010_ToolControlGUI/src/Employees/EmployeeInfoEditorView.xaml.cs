/*
 * Code-behind for the employee info editor view, which only loads its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    public partial class EmployeeInfoEditorView : UserControl
    {
        public EmployeeInfoEditorView()
        {
            InitializeComponent();
        }
    }
}
