using System.Windows.Controls;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public partial class LockFailDialogView : UserControl
    {
        public LockFailDialogView()
        {
            InitializeComponent();
        }
    }
}
