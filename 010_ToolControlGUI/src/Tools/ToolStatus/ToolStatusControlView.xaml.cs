using System.Windows.Controls;

namespace ToolControlGUI.Tools.ToolStatus
{
    public partial class ToolStatusControlView : UserControl
    {
        public ToolStatusControlView()
        {
            InitializeComponent();
        }
    }
}
