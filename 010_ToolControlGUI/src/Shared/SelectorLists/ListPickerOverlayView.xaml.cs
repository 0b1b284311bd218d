/*
 * Code-behind for a user control that puts keyboard focus on its FilterTextBox once the control
 * has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Interaction logic for ListPickerOverlayView.xaml
    /// </summary>
    public partial class ListPickerOverlayView : UserControl
    {
        public ListPickerOverlayView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded because the text box must be in the visual tree before it can
            // take keyboard focus.
            Keyboard.Focus(FilterTextBox);
        }
    }
}
