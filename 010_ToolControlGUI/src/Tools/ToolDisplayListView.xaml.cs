using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolDisplayListView : UserControl
    {
        public ToolDisplayListView()
        {
            InitializeComponent();
        }
    }
}
