/*
 * Code-behind for a login form: loading focuses the empty user-name box or else the password box,
 * and login hands three password boxes to the DataContext view model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Employees.EmployeeAccess
{
    public partial class LoginInfoGetterHiResView : UserControl
    {
        public LoginInfoGetterHiResView()
        {
            this.InitializeComponent();
        }

        private void OnLoginClick(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext is not a LoginInfoGetterHiResVM.
            var loginVM = (LoginInfoGetterHiResVM)DataContext;
            loginVM.Finish(new List<PasswordBox>() { this.UserPasswordBox, this.NewPasswordBox, this.NewPasswordConfirmBox });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.UserNameInput.Text))
                this.UserNameInput.Focus();
            else
                this.UserPasswordBox.Focus();
        }
    }
}
