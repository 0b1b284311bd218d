using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class DiagnosticsTextView : UserControl
    {
        public DiagnosticsTextView()
        {
            InitializeComponent();
        }
    }
}
