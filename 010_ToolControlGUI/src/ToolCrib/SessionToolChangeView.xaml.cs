/*
 * Selects all of a text box's text when it gains focus, when a binding writes a new value into it,
 * and when Return is pressed. On Return it first pushes the typed text to the bound source. Every
 * handler ignores senders that are not a TextBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Interaction logic for SessionToolChangeView.xaml
    /// </summary>
    public partial class SessionToolChangeView : UserControl
    {
        public SessionToolChangeView()
        {
            InitializeComponent();
        }

        private void TextGotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is TextBox textBox)
                {
                    // Writes the typed text to the source now, without waiting for the binding's
                    // own update trigger.
                    textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    textBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// Runs when a binding updates the box, so a value coming from the source shows up
        /// selected.
        /// </summary>
        private void TextBoxTargetUpdated(object sender, DataTransferEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }
    }
}
