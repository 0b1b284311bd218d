using System.Windows.Controls;

namespace ToolControlDevice.Employees
{
    public partial class EmployeeEditMenuView : UserControl
    {
        public EmployeeEditMenuView()
        {
            InitializeComponent();
        }
    }
}
