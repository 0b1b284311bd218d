using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.ToolCrib.Signatures
{
    /// <summary>
    /// Interaction logic for SignaturePadView.xaml. The pad is a WinForms control, so its signature
    /// is read and written here rather than bound.
    /// </summary>
    public partial class SignaturePadView : UserControl
    {
        public SignaturePadView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Capturing switches the tablet on; viewing shows the stored signature, which is empty
        /// when it could not be loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is SignaturePadVM vm)
            {
                if (vm.CaptureMode)
                {
                    SignaturePad.SetTabletState(1);
                }
                else
                {
                    SignaturePad.SetSigString(vm.ImportedSignature ?? string.Empty);
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SignaturePad.SetTabletState(0);
        }

        private void OnClearClick(object sender, RoutedEventArgs e)
        {
            SignaturePad.ClearTablet();
        }

        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            (DataContext as SignaturePadVM)?.SignatureAccepted(SignaturePad.GetSigString());
        }
    }
}
