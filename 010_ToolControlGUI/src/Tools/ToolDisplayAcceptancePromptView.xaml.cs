using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolDisplayAcceptancePromptView : UserControl
    {
        public ToolDisplayAcceptancePromptView()
        {
            InitializeComponent();
        }
    }
}
