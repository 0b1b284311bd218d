using System.Windows;
using Common;
using Common.EventAggregator.Events;
using static GuiShared.Events;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Portal.UserControls
{
    /// <summary>
    /// Window of the portal emulator, bound to the HAL mock; it closes when the device reinitializes.
    /// </summary>
    public partial class HalSimulatorWindow : System.Windows.Window
    {
        private PortalHALMock mHardwareMock;
        private readonly IDeviceInfo mInfo;

        public HalSimulatorWindow(PortalHALMock portalHal, IDeviceInfo info)
        {
            mHardwareMock = portalHal;
            mInfo = info;

            DataContext = mHardwareMock;
            InitializeComponent();

            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            // Docks the window to the right edge at full work-area height.
            Left = SystemParameters.PrimaryScreenWidth - Width;
            Top = 0;
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            Dispose();
            ThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(Close);
        }

        /// <summary>
        /// The mock is disposed once; a second call does nothing to it.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
            mHardwareMock?.Dispose();
            mHardwareMock = null;
        }
    }
}
