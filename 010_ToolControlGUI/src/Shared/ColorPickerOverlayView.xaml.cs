using System.Windows.Controls;

namespace ToolControlGUI.Shared
{
    public partial class ColorPickerOverlayView : UserControl
    {
        public ColorPickerOverlayView()
        {
            InitializeComponent();
        }
    }
}
