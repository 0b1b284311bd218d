using System.Windows.Controls;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// View of DiagnosticsVM: the service logs, camera diagnostics and diagnostic report buttons.
    /// </summary>
    public partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
