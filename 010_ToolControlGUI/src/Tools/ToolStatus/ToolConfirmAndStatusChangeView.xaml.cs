/*
 * User control that treats a mouse press inside it as user activity, running its overlay view
 * model's reset-inactivity-timer command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools.ToolStatus
{
    /// <summary>
    /// Interaction logic for ToolConfirmAndStatusChangeView.xaml
    /// </summary>
    public partial class ToolConfirmAndStatusChangeView : UserControl
    {
        public ToolConfirmAndStatusChangeView()
        {
            InitializeComponent();
        }

        private void OnUserControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens unless DataContext is an AbstractOverlayBaseVM; e.Handled stays
            // unset, so the press still reaches child controls.
            if (DataContext is AbstractOverlayBaseVM vm)
                vm.ResetInactivityTimerCommand.Execute(null);
        }
    }
}
