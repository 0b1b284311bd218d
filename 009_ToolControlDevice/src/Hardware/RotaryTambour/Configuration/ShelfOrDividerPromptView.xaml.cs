using System.Windows.Controls;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public partial class ShelfOrDividerPromptView : UserControl
    {
        public ShelfOrDividerPromptView()
        {
            InitializeComponent();
        }
    }
}
