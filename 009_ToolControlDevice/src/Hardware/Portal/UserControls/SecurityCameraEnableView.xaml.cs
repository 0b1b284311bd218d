using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    public partial class SecurityCameraEnableView : UserControl
    {
        public SecurityCameraEnableView()
        {
            InitializeComponent();
        }
    }
}
