using System.Windows.Controls;

namespace ToolControlGUI.Employees
{
    /// <summary>
    /// View of EmployeeLocationsVM and GroupLocationsVM: the profile held at each location, as a tree.
    /// </summary>
    public partial class LocationProfilesTreeView : UserControl
    {
        public LocationProfilesTreeView()
        {
            InitializeComponent();
        }
    }
}
