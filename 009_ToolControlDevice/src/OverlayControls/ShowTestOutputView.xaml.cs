using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class ShowTestOutputView : UserControl
    {
        public ShowTestOutputView()
        {
            InitializeComponent();
        }
    }
}
