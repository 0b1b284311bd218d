using System.Windows.Controls;

namespace ToolControlGUI.Subscriptions.Notifications
{
    public partial class EditNotificationView : UserControl
    {
        public EditNotificationView()
        {
            InitializeComponent();
        }
    }
}
