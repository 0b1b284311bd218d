using System.Windows.Controls;

namespace ToolControlDevice.Hardware.TorqCheck
{
    /// <summary>
    /// View for the TorqCheck DiagnosticsVM, shown inside its StandardOverlayVM (registered in
    /// App.xaml).
    /// </summary>
    public partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
