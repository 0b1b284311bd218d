using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public partial class NotificationsView : UserControl
    {
        public NotificationsView()
        {
            InitializeComponent();
        }
    }
}
