using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class AltLogInAccessView : UserControl
    {
        public AltLogInAccessView()
        {
            InitializeComponent();
        }
    }
}
