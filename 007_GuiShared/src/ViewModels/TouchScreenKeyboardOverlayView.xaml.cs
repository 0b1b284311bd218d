using System.Windows;
using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// The password box can't be bound, so its password is handed to the view model's text here.
    /// </summary>
    public partial class TouchScreenKeyboardOverlayView : UserControl
    {
        public TouchScreenKeyboardOverlayView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is TouchScreenKeyboardOverlayVM vm && vm.Text != PasswordEntry.Password)
            {
                vm.Text = PasswordEntry.Password;
            }
        }

        /// <summary>
        /// When the text is hidden again, the password box starts from the text typed while it was shown.
        /// </summary>
        private void OnPasswordEntryIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (PasswordEntry.IsVisible && DataContext is TouchScreenKeyboardOverlayVM vm && vm.Text != PasswordEntry.Password)
            {
                PasswordEntry.Password = vm.Text;
            }
        }
    }
}
