using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class StandardOverlayView : UserControl
    {
        public StandardOverlayView()
        {
            InitializeComponent();
        }
    }
}
