namespace ToolControlGUI.Shared {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Password boxes can't be bound, so OK hands both of them to the view model.
    /// </summary>
    public partial class PasswordChangeOverlayView : UserControl {
        public PasswordChangeOverlayView() {
            this.InitializeComponent();
        }

        private void OnChangeClick(object sender, RoutedEventArgs e) {
            (this.DataContext as PasswordChangeOverlayVM)?.ChangeExecute(this.NewPasswordBox, this.ConfirmPasswordBox);
        }
    }
}
