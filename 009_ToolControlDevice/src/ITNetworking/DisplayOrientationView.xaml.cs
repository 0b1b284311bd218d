using System.Windows.Controls;

namespace ToolControlDevice.ITNetworking
{
    public partial class DisplayOrientationView : UserControl
    {
        public DisplayOrientationView()
        {
            InitializeComponent();
        }
    }
}
