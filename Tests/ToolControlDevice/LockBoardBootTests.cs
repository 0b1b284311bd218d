using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GuiShared;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockStatus;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.LockBoard_PI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// The device's lock board start (bootloader, then the HAL built with the default battery
    /// configuration and the lock delays) against the lock board program, which Tests/App.config
    /// puts on loopback for HardwareInterface.
    /// </summary>
    public class LockBoardBootTests
    {
        private class Hal : IHalLockBoard_PI
        {
            public IHardwareCommandExecuter CameraPowerControllerInterface { get; set; }
            public IHardwareCommandExecuter SetSystemModeInterface { get; set; }
            public ILockStatusProvider LockStatusInterface { get; set; }
            public IDrawerStateChangeEventProvider DrawerStateChangeProvider { get; set; }
            public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
            public IBatteryStatusProvider BatteryStatusInterface { get; set; }
        }

        [Fact]
        public void BootReachesApplicationModeAndTheDefaultBatteryConfigurationBuildsTheHal()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LockBoardPi.exe");
            using (var board = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" -noboard -address {HardwareInterface.IP_ADDRESS} -port {HardwareInterface.PORT}")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                board.OutputDataReceived += (sender, e) => { };
                board.BeginOutputReadLine();
                var hal = new Hal();
                var result = new TaskCompletionSource<ConditionInfo>();
                var initializer = new Initializer(hal, new FirmwareVersions(), AbstractDeviceInitializer.GetDefaultDeviceParameters());
                try
                {
                    initializer.Start(r => result.TrySetResult(r));
                    Assert.True(result.Task.Wait(60000), "the lock board start does not finish");
                    Assert.Equal(ConditionCodes.Success, result.Task.Result.Condition);
                    Assert.NotNull(hal.BatteryStatusInterface);
                }
                finally
                {
                    initializer.Dispose();
                    board.Kill();
                }
            }
        }
    }
}
