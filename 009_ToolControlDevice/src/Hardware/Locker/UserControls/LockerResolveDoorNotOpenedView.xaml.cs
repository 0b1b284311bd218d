using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public partial class LockerResolveDoorNotOpenedView : UserControl
    {
        public LockerResolveDoorNotOpenedView()
        {
            InitializeComponent();
        }
    }
}
