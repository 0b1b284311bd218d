using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class ProcessStatusOverlayView : UserControl
    {
        public ProcessStatusOverlayView()
        {
            InitializeComponent();
        }
    }
}
