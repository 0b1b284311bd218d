using System.Windows.Controls;

namespace ToolControlGUI.Tools.InProcess
{
    public partial class ToolProcessInfoView : UserControl
    {
        public ToolProcessInfoView()
        {
            InitializeComponent();
        }
    }
}
