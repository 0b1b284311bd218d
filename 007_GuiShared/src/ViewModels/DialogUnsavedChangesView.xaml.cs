using System.Windows.Controls;

namespace GuiShared.ViewModels
{
    public partial class DialogUnsavedChangesView : UserControl
    {
        public DialogUnsavedChangesView()
        {
            InitializeComponent();
        }
    }
}
