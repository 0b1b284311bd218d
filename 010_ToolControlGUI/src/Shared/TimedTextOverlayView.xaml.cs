using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class TimedTextOverlayView : UserControl
    {
        public TimedTextOverlayView()
        {
            InitializeComponent();
        }
    }
}
