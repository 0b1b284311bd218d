using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public partial class ToolChoiceConfirmView : UserControl
    {
        public ToolChoiceConfirmView()
        {
            InitializeComponent();
        }
    }
}
