using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// View for DeviceImageWithPromptVM (registered in App.xaml).
    /// </summary>
    public partial class DeviceImageWithPromptView : UserControl
    {
        public DeviceImageWithPromptView()
        {
            InitializeComponent();
        }
    }
}
