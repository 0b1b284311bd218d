/*
 * Window that binds to a toolbox HAL mock, places itself along the right edge of the primary
 * screen at full height, and closes when a window-reinitialize event arrives. Closing on
 * reinitialize first removes its event subscription so the closed window no longer reacts to later
 * requests.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// Interaction logic for ToolboxHalSimulatorWindow.xaml
    /// </summary>
    public partial class ToolboxHalSimulatorWindow : Window
    {
        private ToolboxHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        public ToolboxHalSimulatorWindow(ToolboxHALMock toolboxHal, IDeviceInfo info)
        {
            mHardwareMock = toolboxHal;
            mInfo = info;
            // DataContext is set before InitializeComponent, so bindings declared in the XAML
            // resolve against the mock from the start.
            DataContext = mHardwareMock;
            
            InitializeComponent();
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // Width comes from the XAML, so the window hugs the right edge; for example, a
            // 1920-wide screen and a Width of 400 give a Left of 1520.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            // Both delegates end by queuing Close on the UI thread; only the first one
            // unsubscribes before doing so.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ToolControlSystem.Enums.ConditionLocations.HardwareSimulatorWindowTitle, mInfo, () =>
            {
                Dispose();
                ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
            }, () =>
            {
                ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
            });
        }

        /// <summary>
        /// Only removes the reinitialize subscription; nothing else is released here.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
        }

        public void InjectToolDetectMonitor(ToolDetectionMonitor monitor)
        {
            // Replaces the detection monitor on the bound mock after construction.
            mHardwareMock.DetectionMonitor = monitor;
        }
    }
}
