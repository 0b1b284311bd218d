using System.Windows.Controls;

namespace GuiShared.Diagnostics
{
    public partial class UserScanDiagnosticsView : UserControl
    {
        public UserScanDiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
