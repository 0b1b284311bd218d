using System.Windows.Controls;

namespace ToolControlDevice.ToolCrib
{
    /// <summary>
    /// Interaction logic for EmployeeLoginScreen.xaml
    /// </summary>
    public partial class EmployeeLoginScreen : UserControl
    {
        /// <summary>
        /// Only the XAML is loaded here; this class has no logic of its own.
        /// </summary>
        public EmployeeLoginScreen()
        {
            InitializeComponent();
        }
    }
}
