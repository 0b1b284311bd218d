using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public partial class BinNavigationView : UserControl
    {
        public BinNavigationView()
        {
            InitializeComponent();
        }
    }
}
