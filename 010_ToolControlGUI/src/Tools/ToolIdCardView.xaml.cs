using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolIdCardView : UserControl
    {
        public ToolIdCardView()
        {
            InitializeComponent();
        }
    }
}
