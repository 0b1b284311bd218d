using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.ColorTagConfig
{
    /// <summary>
    /// View for ColorTagBinEditorVM, shown inside its StandardOverlayVM (registered in App.xaml).
    /// </summary>
    public partial class ColorTagBinEditorView : UserControl
    {
        public ColorTagBinEditorView()
        {
            InitializeComponent();
        }
    }
}
