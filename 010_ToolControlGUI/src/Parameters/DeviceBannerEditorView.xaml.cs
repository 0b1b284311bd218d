using System.Windows.Controls;

namespace ToolControlGUI.Parameters
{
    /// <summary>
    /// View of DeviceBannerEditorVM: the banner devices show at unlock and its font size.
    /// </summary>
    public partial class DeviceBannerEditorView : UserControl
    {
        public DeviceBannerEditorView()
        {
            InitializeComponent();
        }
    }
}
