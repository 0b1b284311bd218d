using Database;
using Database.Getters;
using System.Security;
using System.Windows.Controls;
using ToolControlSystem;

namespace ToolControlGUI.Employees
{
    public partial class EmployeeInfoEditorView : UserControl
    {
        public EmployeeInfoEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The password is pushed into the DataContext's NewPassword through dynamic binding by
        /// name. A DataContext without that property throws at run time.
        /// </summary>
        private void OnNewPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext != null)
                ((dynamic)DataContext).NewPassword = ((PasswordBox) sender).SecurePassword;
        }

        private void OnConfirmPasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext != null)
                ((dynamic)DataContext).ConfirmPassword = ((PasswordBox)sender).SecurePassword;
        }
    }
}
