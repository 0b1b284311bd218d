using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// View of EmployeeGroupsVM and GroupEmployeesVM: a grid of groups (or employees) with their membership tick.
    /// </summary>
    public partial class MembershipsView : UserControl
    {
        public MembershipsView()
        {
            InitializeComponent();
        }
    }
}
