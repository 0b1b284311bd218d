using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.DrawerImageDiagnostics
{
    /// <summary>
    /// View for DrawerImageDiagnosticsVM (needs a DataTemplate entry in App.xaml).
    /// </summary>
    public partial class DrawerImageDiagnosticsView : UserControl
    {
        public DrawerImageDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
