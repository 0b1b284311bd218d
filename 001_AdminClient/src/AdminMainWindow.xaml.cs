using System;
using System.Windows;

namespace AdminClient
{
    /// <summary>
    /// Hosts the AdminMainControl for the Mediator; the control's event subscriptions are removed
    /// when the window closes.
    /// </summary>
    public partial class AdminMainWindow : Window
    {
        public AdminMainWindow(Mediator mediator)
        {
            InitializeComponent();
            DataContext = mediator;
            MainControl = new AdminMainControl(mediator);
            MainControlHost.Content = MainControl;
        }

        public AdminMainControl MainControl { get; }

        protected override void OnClosed(EventArgs e)
        {
            MainControl.Dispose();
            base.OnClosed(e);
        }
    }
}
