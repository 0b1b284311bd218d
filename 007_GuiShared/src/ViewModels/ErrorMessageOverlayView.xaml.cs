using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class ErrorMessageOverlayView : UserControl
    {
        public ErrorMessageOverlayView()
        {
            InitializeComponent();
        }
    }
}
