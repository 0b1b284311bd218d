using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls
{
    public partial class DrawerFoamTrainingOverlayView : UserControl
    {
        public DrawerFoamTrainingOverlayView()
        {
            InitializeComponent();
        }
    }
}
