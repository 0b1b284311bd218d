using System.Windows.Controls;

namespace ToolControlGUI.HardwareInterfaces.RFIDeas
{
    public partial class BadgeFormatUploadView : UserControl
    {
        public BadgeFormatUploadView()
        {
            InitializeComponent();
        }
    }
}
