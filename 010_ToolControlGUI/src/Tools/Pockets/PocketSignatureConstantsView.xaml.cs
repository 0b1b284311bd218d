using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Tools.Pockets
{
    public partial class PocketSignatureConstantsView : UserControl
    {
        public PocketSignatureConstantsView()
        {
            InitializeComponent();
        }

        // The view model is told of each key (Enter commits) and of leaving a constant.
        private void OnConstantKeyUp(object sender, KeyEventArgs e)
        {
            (DataContext as AbstractPocketSignatureConstantsVM)?.KeyPressedInConstant(e.Key);
        }

        private void OnConstantLostFocus(object sender, RoutedEventArgs e)
        {
            (DataContext as AbstractPocketSignatureConstantsVM)?.ConstantLostFocus();
        }
    }
}
