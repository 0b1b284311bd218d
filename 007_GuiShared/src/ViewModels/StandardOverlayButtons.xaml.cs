using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class StandardOverlayButtons : UserControl
    {
        public StandardOverlayButtons()
        {
            InitializeComponent();
        }
    }
}
