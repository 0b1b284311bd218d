using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class StandardDeviceOverlayView : UserControl
    {
        public StandardDeviceOverlayView()
        {
            InitializeComponent();
        }
    }
}
