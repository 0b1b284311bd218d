using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class HelpOverlayView : UserControl
    {
        public HelpOverlayView()
        {
            InitializeComponent();
        }
    }
}
