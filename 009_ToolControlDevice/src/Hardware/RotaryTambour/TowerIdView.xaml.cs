using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    public partial class TowerIdView : UserControl
    {
        public TowerIdView()
        {
            InitializeComponent();
        }
    }
}
