using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools {
    /// <summary>
    /// Interaction logic for ColorTagEditOverlayView.xaml
    /// </summary>
    public partial class ColorTagEditOverlayView:UserControl {
        private ColorTagEditOverlayVM mVm;
        private ColorTagEditOverlayVM Vm {
            get {
                if(mVm==null) {
                    // The view model is read from DataContext once and cached. A later DataContext
                    // change is not seen until Unload clears the cache.
                    mVm = DataContext as ColorTagEditOverlayVM;
                }
                return mVm;
            }
        }

        public ColorTagEditOverlayView() : base() => InitializeComponent();

        /// <summary>
        /// Event code to process all key events for panel.
        /// </summary>
        /// <param name="sender">Window sender.</param>
        /// <param name="e">Key event arguments.</param>
        private void OnPreviewKeyDown(object sender,KeyEventArgs e) {
            // Marks every key as handled, including keys that match no branch below, so no key
            // reaches the colour list or any ancestor while the overlay has focus.
            e.Handled=true;
            if(e.Key>=Key.D0&&e.Key<=Key.D9) {
                // Key.D0 to Key.D9 are consecutive enum values, so subtracting D0 gives the digit
                // 0 to 9; D3 gives 3.
                SendColorToVM((int)e.Key-(int)Key.D0);
            }
            else if(e.Key>=Key.NumPad0&&e.Key<=Key.NumPad9) {
                SendColorToVM((int)e.Key-(int)Key.NumPad0);

            } else if(e.Key==Key.Delete||e.Key==Key.Back) {
                SendDeleteToVM();
            } else if(e.Key==Key.Return) {
                SendFinishToVM();
            } else if(e.Key==Key.Escape) {
                SendCancelToVM();

            }
        }

        private void SendDeleteToVM() {
            if(Vm!=null&&Vm.EraseLastColorCommand.CanExecute(null)) {
                Vm.EraseLastColorCommand.Execute(null);
            }
        }

        private void SendColorToVM(int color) {
            if(Vm!=null&&Vm.SelectNextColorCommand.CanExecute(null)) {
                // Only digits that are defined TagColors values reach the view model; other digits
                // are dropped.
                if(Enum.IsDefined(typeof(TagColors),color)) {
                    Vm.SelectNextColorCommand.Execute(color);
                }
            }
        }

        private void SendFinishToVM() {
            if(Vm!=null&&Vm.FinishCommand.CanExecute(null)) {
                Vm.FinishCommand.Execute(null);
            }
        }

        private void SendCancelToVM() {
            if(Vm!=null&&Vm.CancelCommand.CanExecute(null)) {
                Vm.CancelCommand.Execute(null);
            }
        }

        /// <summary>
        /// Event code to focus on overlay control.
        /// </summary>
        /// <param name="sender">Unused control sender.</param>
        /// <param name="e">Event Arguments.</param>
        private void OnControlLoaded(object sender,RoutedEventArgs e) {
            // Gives the list keyboard focus so key presses route through the Grid's PreviewKeyDown
            // handler.
            ColorListControl.Focus();
        }
        /// <summary>
        /// Clean-up code when control is unloaded.
        /// </summary>
        /// <param name="sender">Unused control sender.</param>
        /// <param name="e"> Event arguments.</param>
        private void OnControlUnloaded(object sender,RoutedEventArgs e) {
            // Clears the cached view model so it is read again from DataContext if the control is
            // loaded again.
            mVm=null;
        }
    }
}
