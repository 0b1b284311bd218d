/*
 * Code-behind for a single-choice tool selector that builds its markup and turns every mouse press
 * within it into a call to the overlay view model's inactivity-reset command.
 */
using GuiShared.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Tools.Selectors
{
    /// <summary>
    /// ToolSingleSelectView.xaml 的交互逻辑
    /// </summary>
    public partial class ToolSingleSelectView : UserControl
    {
        public ToolSingleSelectView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preview tunneling means even presses consumed by child controls reach here first.
        /// </summary>
        private void OnUserControlPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 🆕 用户交互时重置不活动计时器
            if (DataContext is AbstractOverlayBaseVM vm)
            {
                vm.ResetInactivityTimerCommand.Execute(null);
            }
        }
    }
}
