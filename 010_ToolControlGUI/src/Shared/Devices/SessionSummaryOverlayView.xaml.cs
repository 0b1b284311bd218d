/*
 * Code-behind for an overlay whose mouse press anywhere on it runs the cancel command of its bound
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.Devices
{
    public partial class SessionSummaryOverlayView : UserControl
    {
        public SessionSummaryOverlayView()
        {
            InitializeComponent();
        }

        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the DataContext is not a SessionSummaryOverlayVM or its
            // CancelCommand is null; the command receives no parameter.
            if (DataContext is SessionSummaryOverlayVM vm)
                vm.CancelCommand?.Execute(null);
        }
    }
}
