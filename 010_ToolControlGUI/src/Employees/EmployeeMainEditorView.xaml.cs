/*
 * Code-behind for the employee editor control, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    public partial class EmployeeMainEditorView : UserControl
    {
        public EmployeeMainEditorView()
        {
            InitializeComponent();
        }
    }
}
