using System.Windows;

namespace AdminClient
{
    /// <summary>
    /// Dialog over a ServiceSelectorVM. ShowDialog gives true only when the user connects to a
    /// selected service; cancelling or closing gives false.
    /// </summary>
    public partial class ServiceSelectorWindow : Window
    {
        public ServiceSelectorWindow()
        {
            InitializeComponent();
        }

        private void OnConnectClick(object sender, RoutedEventArgs e)
        {
            if ((DataContext as ServiceSelectorVM)?.SelectedOption != null)
            {
                DialogResult = true;
            }
        }
    }
}
