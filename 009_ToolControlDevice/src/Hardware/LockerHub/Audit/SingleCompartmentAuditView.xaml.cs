using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.Audit
{
    public partial class SingleCompartmentAuditView : UserControl
    {
        public SingleCompartmentAuditView()
        {
            InitializeComponent();
        }
    }
}
