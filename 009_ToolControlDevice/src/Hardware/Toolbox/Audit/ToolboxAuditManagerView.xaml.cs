using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    /// <summary>
    /// View for ToolboxAuditManager (registered in App.xaml).
    /// </summary>
    public partial class ToolboxAuditManagerView : UserControl
    {
        public ToolboxAuditManagerView()
        {
            InitializeComponent();
        }
    }
}
