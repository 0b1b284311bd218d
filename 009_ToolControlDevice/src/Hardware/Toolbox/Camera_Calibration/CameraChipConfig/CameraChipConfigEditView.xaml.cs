using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CameraChipConfig
{
    /// <summary>
    /// View for CameraChipConfigEditVM, shown inside its StandardOverlayVM (registered in App.xaml).
    /// </summary>
    public partial class CameraChipConfigEditView : UserControl
    {
        public CameraChipConfigEditView()
        {
            InitializeComponent();
        }
    }
}
