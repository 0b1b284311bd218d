using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class QROverlayView : UserControl
    {
        public QROverlayView()
        {
            InitializeComponent();
        }
    }
}
