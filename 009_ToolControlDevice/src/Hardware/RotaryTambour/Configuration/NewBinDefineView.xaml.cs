using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public partial class NewBinDefineView : UserControl
    {
        public NewBinDefineView()
        {
            InitializeComponent();
        }
    }
}
