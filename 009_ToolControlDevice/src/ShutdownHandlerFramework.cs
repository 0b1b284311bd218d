using System.Windows;
using GuiShared;

namespace ToolControlDevice
{
    /// <summary>
    /// Shutdown of the WPF device application: after the shared shutdown steps the application
    /// itself exits on the UI thread.
    /// </summary>
    public class ShutdownHandlerFramework : AbstractShutdownHandler
    {
        public ShutdownHandlerFramework(AbstractDeviceInfo deviceInfo, ShutdownRequestInfo shutdownRequest)
            : base(deviceInfo, shutdownRequest, deviceInfo.HardwareLayer, ExitApplication)
        {
        }

        private static void ExitApplication()
        {
            Application.Current?.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
    }
}
