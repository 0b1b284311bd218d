using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    /// <summary>
    /// View for the drawer image browsers (registered in App.xaml for AbstractDrawerImageBrowserVM).
    /// </summary>
    public partial class DrawerImageBrowserView : UserControl
    {
        public DrawerImageBrowserView()
        {
            InitializeComponent();
        }
    }
}
