using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    public partial class FxConfigurationSelectView : UserControl
    {
        public FxConfigurationSelectView()
        {
            InitializeComponent();
        }
    }
}
