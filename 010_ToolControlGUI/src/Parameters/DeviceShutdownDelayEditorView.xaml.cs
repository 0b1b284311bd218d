using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of DeviceShutdownDelayEditorVM: the delay before a device on battery powers off.
    /// </summary>
    public partial class DeviceShutdownDelayEditorView : UserControl
    {
        public DeviceShutdownDelayEditorView()
        {
            InitializeComponent();
        }
    }
}
