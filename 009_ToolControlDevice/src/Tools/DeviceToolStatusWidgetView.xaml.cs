using System.Windows.Controls;

namespace ToolControlDevice.Tools
{
    public partial class DeviceToolStatusWidgetView : UserControl
    {
        public DeviceToolStatusWidgetView()
        {
            InitializeComponent();
        }
    }
}
