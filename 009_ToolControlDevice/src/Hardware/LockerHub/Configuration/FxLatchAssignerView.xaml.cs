using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Configuration
{
    public partial class FxLatchAssignerView : UserControl
    {
        public FxLatchAssignerView()
        {
            InitializeComponent();
        }
    }
}
