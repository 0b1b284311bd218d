using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    /// <summary>
    /// View for CameraDebugOptionsSelectVM (registered in App.xaml).
    /// </summary>
    public partial class CameraDebugOptionsSelectView : UserControl
    {
        public CameraDebugOptionsSelectView()
        {
            InitializeComponent();
        }
    }
}
