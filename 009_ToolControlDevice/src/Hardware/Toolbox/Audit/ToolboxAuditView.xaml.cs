using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Audit
{
    /// <summary>
    /// View for ToolboxAuditVM (registered in App.xaml).
    /// </summary>
    public partial class ToolboxAuditView : UserControl
    {
        public ToolboxAuditView()
        {
            InitializeComponent();
        }
    }
}
