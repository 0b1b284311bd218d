/*
 * Shows a locker hardware mock as the window's data context, docked to the right edge of the
 * primary screen at full height. The window listens for a reinitialise request on the UI thread.
 * On a request, a background task unsubscribes and closes the window, and the window is also
 * closed if that task fails. Dispose only removes the event subscription.
 */
using static GuiShared.Events;
using Common.EventAggregator.Events;
using ToolControlDevice.OverlayControls.Menu;
using System;
using System.Windows;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public partial class LockerHalSimulatorWindow : Window
    {
        private LockerHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        public LockerHalSimulatorWindow(LockerHALMock lockerHal, IDeviceInfo info)
        {
            mHardwareMock = lockerHal;
            mInfo = info;
            DataContext = mHardwareMock;

            InitializeComponent();

            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // Width is read after InitializeComponent, so the layout width is in effect.
            // Subtracting it places the window's right edge at the screen edge.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            // Both delegates close the window, so it closes whether or not Dispose succeeds. Close
            // is marshalled back to the UI thread.
            ToolControlGUI.ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.PlcSimulatorReinitialize, mInfo, 
                () => { Dispose(); ToolControlGUI.ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close); },
                () => { ToolControlGUI.ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close); });
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
        }
    }
}
