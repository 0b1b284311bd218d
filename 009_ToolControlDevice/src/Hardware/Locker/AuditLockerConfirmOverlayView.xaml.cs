using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker
{
    public partial class AuditLockerConfirmOverlayView : UserControl
    {
        public AuditLockerConfirmOverlayView()
        {
            InitializeComponent();
        }
    }
}
