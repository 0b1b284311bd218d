using System.Windows.Controls;

namespace ToolControlDevice.OverlayControls.Menu
{
    public partial class MainMenuView : UserControl
    {
        public MainMenuView()
        {
            InitializeComponent();
        }
    }
}
