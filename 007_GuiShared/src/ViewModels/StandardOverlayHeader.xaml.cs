using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class StandardOverlayHeader : UserControl
    {
        public StandardOverlayHeader()
        {
            InitializeComponent();
        }
    }
}
