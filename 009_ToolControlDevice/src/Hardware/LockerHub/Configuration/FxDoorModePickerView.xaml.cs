using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    public partial class FxDoorModePickerView : UserControl
    {
        public FxDoorModePickerView()
        {
            InitializeComponent();
        }
    }
}
