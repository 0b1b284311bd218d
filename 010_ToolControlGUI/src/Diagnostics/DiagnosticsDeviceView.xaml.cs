/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Diagnostics
{
    /// <summary>
    /// Interaction logic for DiagnosticsDeviceView.xaml
    /// </summary>
    public partial class DiagnosticsDeviceView : UserControl
    {
        public DiagnosticsDeviceView()
        {
            InitializeComponent();
        }
    }
}
