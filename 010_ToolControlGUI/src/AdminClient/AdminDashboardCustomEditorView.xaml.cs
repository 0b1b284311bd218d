using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// View of AdminDashboardCustomEditorVM: edit or remove the employee's and the site's dashboard.
    /// </summary>
    public partial class AdminDashboardCustomEditorView : UserControl
    {
        public AdminDashboardCustomEditorView()
        {
            InitializeComponent();
        }
    }
}
