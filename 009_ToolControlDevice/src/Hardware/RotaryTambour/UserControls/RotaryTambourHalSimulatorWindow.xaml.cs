/*
 * Shows a simulator window for a mocked rotary tambour hardware layer and binds its controls
 * straight to the mock. The window sizes itself from the tower count and docks at the top right of
 * the primary screen. When a window reinitialize event arrives, it unsubscribes, disposes the mock
 * and closes.
 */
using GuiShared;
using GuiShared.Device.Hardware.Mocks;
using static GuiShared.Events;
using Common.EventAggregator.Events;
using System;
using System.Windows;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Interaction logic for RotaryTambourHalSimulatorWindow.xaml
    /// </summary>
    public partial class RotaryTambourHalSimulatorWindow : System.Windows.Window
    {
        private RotaryTambourHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hardware"></param>
        /// <param name="deviceInfo"></param>
        public RotaryTambourHalSimulatorWindow(RotaryTambourHALMock hardware, IDeviceInfo deviceInfo, double rightOffset = 0)
        {
            mHardwareMock = hardware;
            mInfo = deviceInfo;

            // The DataContext is set before InitializeComponent so the bindings declared in XAML
            // resolve against the mock as soon as they load.
            DataContext = mHardwareMock;
            InitializeComponent();

            // The handler is marshalled to the UI thread. Dispose removes it again, so the window
            // stays subscribed until Dispose runs.
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>()
                .Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);
            // Each tower gets 310 units of width. Three towers give 930, which replaces the XAML
            // width only when it is larger, so the window never shrinks below its designed width.
            var width = mHardwareMock.NumRotaryTambourTowers * 310;
            if (width > Width)
            {
                Width = width;
            }
            // Docks the window against the right edge of the primary screen. rightOffset pushes it
            // further left, for example when another simulator window already sits there.
            Left = SystemParameters.PrimaryScreenWidth - Width - rightOffset;
            Top = 0;
            this.Height = SystemParameters.MaximizedPrimaryScreenHeight - 10;
        }

        /// <summary>
        /// The close is also queued on the UI thread when disposal fails, so the window closes
        /// either way.
        /// </summary>
        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.RotaryTambourHalSimulatorWindow_OnWindowReinitializeRequested_ProblemClosingSimulatorWindow,
                mInfo,
                () =>
                {
                    Dispose();
                    ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
                },
                () => { ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close); });
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().
                Unsubscribe(OnWindowReinitializeRequested);
            // Clearing the field makes a second Dispose call skip the mock.
            mHardwareMock?.Dispose();
            mHardwareMock = null;
        }
    }
}
