/*
 * Shows a simulated locker hub in a window, binding its view to the mock it is given and closing
 * itself when a window reinitialize request event arrives. The constructor subscribes to that
 * event, and Dispose unsubscribes it and disposes the mock.
 */
using System.Windows;
using Common;
using Common.EventAggregator.Events;
using static GuiShared.Events;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
    public partial class LockerHubHalSimulatorWindow : System.Windows.Window
    {
        private LockerHubHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        public LockerHubHalSimulatorWindow(LockerHubHALMock lockerHubHal, IDeviceInfo info)
        {
            mHardwareMock = lockerHubHal;
            this.mInfo = info;

            // DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against the mock as soon as it loads.
            DataContext = mHardwareMock;
            InitializeComponent();

            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // Width is read after InitializeComponent, so the markup's width decides the offset;
            // the window is docked to the right edge of the primary screen at full working height.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockersHubHalSimulatorButton, mInfo, () =>
            {
                // Dispose runs before Close, so the event subscription is gone before the window
                // closes; the second delegate closes the window without disposing.
                Dispose();
                ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
            }, () =>
            {
                ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
            });
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);

            mHardwareMock?.Dispose();
            // Clearing the field after the null-conditional call means a second Dispose does not
            // dispose the mock again.
            mHardwareMock = null;
        }
    }
}
