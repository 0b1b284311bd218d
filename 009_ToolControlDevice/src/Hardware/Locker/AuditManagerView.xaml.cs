using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Locker
{
    public partial class AuditManagerView : UserControl
    {
        public AuditManagerView()
        {
            InitializeComponent();
        }
    }
}
