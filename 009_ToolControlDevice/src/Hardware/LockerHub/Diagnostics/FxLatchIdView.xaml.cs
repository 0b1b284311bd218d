using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
{
    public partial class FxLatchIdView : UserControl
    {
        public FxLatchIdView()
        {
            InitializeComponent();
        }
    }
}
