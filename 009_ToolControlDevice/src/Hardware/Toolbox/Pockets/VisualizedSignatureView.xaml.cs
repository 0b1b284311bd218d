using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.Toolbox.Pockets
{
    /// <summary>
    /// View for VisualizedSignatureVM (registered in App.xaml). Keys and focus changes in the scoring
    /// constants are handed to the scoring view model, which re-runs detection on them.
    /// </summary>
    public partial class VisualizedSignatureView : UserControl
    {
        public VisualizedSignatureView()
        {
            InitializeComponent();
        }

        private ScoreAlgorithmVM ScoreAlgorithm => (DataContext as VisualizedSignatureVM)?.ScoreAlgorithm;

        /// <summary>
        /// Return commits the typed value before detection re-runs.
        /// </summary>
        private void OnConstantKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                (e.OriginalSource as TextBox)?.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
            ScoreAlgorithm?.KeyPressedInConstant(e.Key);
        }

        private void OnConstantLostFocus(object sender, RoutedEventArgs e)
        {
            ScoreAlgorithm?.ConstantLostFocus();
        }
    }
}
