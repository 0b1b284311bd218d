using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using GuiShared;
using ToolControlDevice;
using ToolControlDevice.StateManagers;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Xunit;
using static GuiShared.Events;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// The device (AbstractDeviceInfo, without the WPF parts of the Mediator) takes the update the
    /// service connection downloaded to its shutdown handler.
    /// </summary>
    public class SoftwareUpdateTests
    {
        private class Device : AbstractDeviceInfo, IShutdownHandler
        {
            public readonly List<ShutdownRequestInfo> Requests = new List<ShutdownRequestInfo>();

            public Device() : base(new DeviceInitializerResults
            {
                Parameters = AbstractDeviceInitializer.GetDefaultDeviceParameters(),
                Config = AbstractDeviceInitializer.GetDefaultDeviceConfig(),
                ConfigOverrides = new DeviceConfigOverrideFileSettings(),
                ProgramMutex = new Mutex(),
                GuiType = GuiTypes.Device,
                ApplicationType = ApplicationTypes.SmartDevice,
            })
            {
            }

            protected override IShutdownHandler GetShutdownHandler(ShutdownRequestInfo shutdownRequest)
            {
                lock (Requests)
                {
                    Requests.Add(shutdownRequest);
                }
                return this;
            }

            public void Shutdown() { }
            public bool CancelShutdown(ShutdownRequestInfo shutdownRequestInfo) => false;
            public override bool DeferInitErrorHandling => false;
            protected override string GetProcessorInfoForDeviceDb() => null;
            protected override AbstractNewDeviceSetup GetNewDeviceSetupManager() => null;
            protected override global::ToolControlSystem.AbstractDateChangeMonitor CreateDateChangeMonitor() => null;
            protected override void InitializeSubClass() { }
            protected override ILogInScanManager CreateLogInListenerMananager() => null;
            protected override IStateManager CreateHardwareLayer() => null;
        }

        private static ShutdownRequestInfo WaitForRequest(Device device, int timeoutMsecs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMsecs)
            {
                lock (device.Requests)
                {
                    if (device.Requests.Count > 0)
                    {
                        return device.Requests[0];
                    }
                }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void PendingUpdateRequestsTheInstallShutdownOnceNoSessionRuns()
        {
            var idle = new Device();
            idle.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Publish("9.19.0.0001");

            var request = WaitForRequest(idle);
            Assert.Equal(ShutdownTypes.SoftwareUpdate, request?.ShutdownMode);
            Assert.Equal("9.19.0.0001", request.SoftwareUpdateVersion);
            Assert.Equal(FileTypes.UpdateDevice, request.SoftwareUpdateFileType);
            idle.Dispose();

            var inSession = new Device();
            inSession.SetCurrentEmployee(new WcfEmployee { Id = 7 });
            inSession.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Publish("9.19.0.0001");
            Assert.Null(WaitForRequest(inSession, 500));

            inSession.EventManager.GetEvent<LogOutCompleteEvent>().Publish(new object());
            Assert.Equal(FileTypes.UpdateDevice, WaitForRequest(inSession)?.SoftwareUpdateFileType);
            inSession.Dispose();
        }
    }
}
