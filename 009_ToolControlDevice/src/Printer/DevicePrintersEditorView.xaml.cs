using System.Windows.Controls;

namespace ToolControlDevice.Printer
{
    public partial class DevicePrintersEditorView : UserControl
    {
        public DevicePrintersEditorView()
        {
            InitializeComponent();
        }
    }
}
