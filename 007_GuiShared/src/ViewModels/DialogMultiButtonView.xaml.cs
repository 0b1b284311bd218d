using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class DialogMultiButtonView : UserControl
    {
        public DialogMultiButtonView()
        {
            InitializeComponent();
        }
    }
}
