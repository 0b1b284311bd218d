using System.Windows.Controls;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    public partial class CompartmentWorkFlowSelectView : UserControl
    {
        public CompartmentWorkFlowSelectView()
        {
            InitializeComponent();
        }
    }
}
