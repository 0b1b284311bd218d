using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public partial class AddNotificationView : UserControl
    {
        public AddNotificationView()
        {
            InitializeComponent();
        }
    }
}
