/*
 * Code-behind that only loads the control's XAML-defined layout.
 */
namespace ToolControlGUI.Subscriptions {
    using System.Windows.Controls;

    public partial class SubscriptionsControl : UserControl {
        public SubscriptionsControl() {
            InitializeComponent();
        }
    }
}
