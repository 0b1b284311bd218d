/*
 * Code-behind for an overlay control that treats any mouse press inside it as activity and asks
 * its overlay view model to reset an inactivity timer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// A prompt for adding a status.
    /// </summary>
    public partial class AddStatusOverlayView : UserControl
    {
        public AddStatusOverlayView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// As a tunnelling Preview event, this runs before child controls handle the press, so
        /// clicks on inner buttons also count.
        /// </summary>
        private void OnUserControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A null or other DataContext is silently skipped.
            if (this.DataContext is AbstractOverlayBaseVM vm)
            {
                vm.ResetInactivityTimerCommand.Execute(null);
            }
        }
    }
}
