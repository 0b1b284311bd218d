using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class DialogOverlayView : UserControl
    {
        public DialogOverlayView()
        {
            InitializeComponent();
        }
    }
}
