using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    public partial class FxLockerView : UserControl
    {
        public FxLockerView()
        {
            InitializeComponent();
        }
    }
}
