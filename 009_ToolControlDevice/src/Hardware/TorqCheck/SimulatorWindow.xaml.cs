/*
 * Code-behind for the emulator window, bound to a HardwareInterfaceMOCK so its controls edit the
 * mock's state and show its log.
 */
using System.Windows;
using System.Windows.Controls;

namespace ToolControlDevice.Hardware.TorqCheck {
    public partial class SimulatorWindow : Window {
        private HardwareInterfaceMOCK mHardwareMock;

        public SimulatorWindow(HardwareInterfaceMOCK hardwareMock) {
            mHardwareMock = hardwareMock;
            DataContext = mHardwareMock;
            InitializeComponent();

            // Runs after InitializeComponent so Width holds the XAML value; docks the window at
            // the primary screen's right edge, full height.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        /// <summary>
        /// Keeps the newest log lines in view.
        /// </summary>
        private void OnResultsTextBoxTextChanged(object sender, TextChangedEventArgs e) {
            (sender as TextBox)?.ScrollToEnd();
        }
    }
}
