/*
 * Code-behind for a WPF user control: clicking a button toggles the checkbox held as its content,
 * and the control takes focus once loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.ToolCrib
{
    public partial class EmployeeSessionScreen : UserControl
    {
        public EmployeeSessionScreen()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = (sender as Button).Content as CheckBox;
            // Negating the nullable IsChecked leaves an indeterminate (null) state unchanged.
            check.IsChecked = !check.IsChecked;
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }
    }
}
