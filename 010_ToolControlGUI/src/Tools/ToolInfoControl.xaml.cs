/*
 * Code-behind for a WPF control that swallows Return key presses and flags the selected tool's
 * info as changed once the typed quantity differs from the stored one.
 */
using System.Windows.Controls;
using System.Windows.Input;


namespace ToolControlGUI.Tools
{
    public partial class ToolInfoControl : UserControl
    {
        public ToolInfoControl()
        {
            this.InitializeComponent();
        }

        private void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handling Return in the preview pass stops it reaching the focused control.
                e.Handled = true;
            }
        }

        private void QuantityTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            ToolChangeVM viewModel = this.DataContext as ToolChangeVM;
            // A null selection yields null, never false, so nothing is flagged; the text "5.0"
            // against a stored 5 parses equal and is also left unflagged.
            if (viewModel.SelectedToolDisplay?.IsChanged == false && decimal.TryParse(this.QuantityTextBox.Text, out decimal res) &&
                res != viewModel.SelectedToolDisplay.ToolInfo.Quantity)
            {
                viewModel.SelectedToolDisplay.ToolInfoIsChanged = true;
            }
        }
    }
}
