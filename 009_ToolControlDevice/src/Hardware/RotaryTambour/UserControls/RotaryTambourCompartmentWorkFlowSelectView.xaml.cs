using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    public partial class RotaryTambourCompartmentWorkFlowSelectView : UserControl
    {
        public RotaryTambourCompartmentWorkFlowSelectView()
        {
            InitializeComponent();
        }
    }
}
