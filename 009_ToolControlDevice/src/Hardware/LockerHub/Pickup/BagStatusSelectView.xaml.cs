using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public partial class BagStatusSelectView : UserControl
    {
        public BagStatusSelectView()
        {
            InitializeComponent();
        }
    }
}
