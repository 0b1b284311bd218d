using ToolControlGUI.Tools.ToolStatus;

namespace ToolControlGUI.Tools.ToolStatus
{
    using System.Windows;
    using System.Windows.Controls;
    using Common;
    using GuiShared.ViewModels;

    /// <summary>
    /// A prompt for whether to clear status for tools that are returned.
    /// </summary>
    public partial class ClearStatusAtReturnPromptView : UserControl
    {
        /// <summary>
        /// Builds the controls declared in the XAML; the view holds no logic of its own.
        /// </summary>
        public ClearStatusAtReturnPromptView()
        {
            this.InitializeComponent();
        }
    }
}
