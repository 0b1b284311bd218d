using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class HardwareInitializerOverlayView : UserControl
    {
        public HardwareInitializerOverlayView()
        {
            InitializeComponent();
        }
    }
}
