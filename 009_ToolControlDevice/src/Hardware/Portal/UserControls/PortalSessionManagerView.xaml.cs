using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    public partial class PortalSessionManagerView : UserControl
    {
        public PortalSessionManagerView()
        {
            InitializeComponent();
        }
    }
}
