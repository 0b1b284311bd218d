/*
 * Recomputes a tool's new total quantity from the typed change on each key release, and finishes
 * on Enter; loading focuses and selects the input box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ToolControlGUI.Tools
{
    public partial class ToolQuantityUpdate : UserControl
    {
        public ToolQuantityUpdate()
        {
            InitializeComponent();
        }

        private void QuantityToUpdate_KeyUp( object sender, KeyEventArgs e )
        {
            ToolQuantityUpdateOverlayVM DataContext = this.DataContext as ToolQuantityUpdateOverlayVM;
            decimal QuantityChange;

            if ( decimal.TryParse( QuantityToUpdate.Text, out QuantityChange ) && ( QuantityChange > 0 ) )
            {
                // Reloading adds the change, otherwise it is subtracted: with a current quantity
                // of 10 and a typed 3, the new total is 13 or 7.
                DataContext.NewTotalQuantity = DataContext.Reloading ? DataContext.CurrentQuantity + QuantityChange : DataContext.CurrentQuantity - QuantityChange;
            }
            else
            {
                // Unparsable, zero or negative input resets the total to the current quantity.
                DataContext.NewTotalQuantity = DataContext.CurrentQuantity;
            }

            // Runs after the recalculation, so the command sees the total for this keystroke.
            if ( e.Key == Key.Return && DataContext.FinishCommand.CanExecute( null ) == true )
            {
                DataContext.FinishCommand.Execute( null );
            }
        }

        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            QuantityToUpdate.Focus();
            Keyboard.Focus( QuantityToUpdate );
            QuantityToUpdate.SelectAll();
        }
    }
}
