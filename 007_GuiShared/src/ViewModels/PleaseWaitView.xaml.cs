using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class PleaseWaitView : UserControl
    {
        public PleaseWaitView()
        {
            InitializeComponent();
        }
    }
}
