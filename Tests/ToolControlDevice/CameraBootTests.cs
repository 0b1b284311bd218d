using System;
using System.Reflection;
using System.Threading.Tasks;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Communication.Sockets;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// The camera's bootloader against a camera link that the bootloader reaches through its
    /// interface: the camera connects when listened for, reports its boot status and drops off
    /// the link when it is booted; and the start of a master slot with several cameras active.
    /// </summary>
    public class CameraBootTests
    {
        private class CameraLink : HardwareInterface, IHardwareInterface
        {
            private readonly byte[] mBootStatus;
            public CameraLink(byte[] bootStatus) : base(CameraHardwareSlots.Camera2) { mBootStatus = bootStatus; }
            public new event Action<HardwareCommands, byte[]> MessageReceived;
            public new event Action<ICommandExchanger, bool> ConnectionChangedEvent;
            public override void StartConnecting() => Task.Run(() => ConnectionChangedEvent?.Invoke(this, true));
            public new void CommandSend(HardwareCommands command, byte[] data) => Task.Run(() =>
            {
                if (command == HardwareCommands.GetBootStatus) MessageReceived?.Invoke(HardwareCommands.ReportBootStatus, mBootStatus);
                else if (command == HardwareCommands.BootLoaderExecute) ConnectionChangedEvent?.Invoke(this, false);
            });
        }

        /// <summary>
        /// A master slot whose camera connects as soon as the connection is started.
        /// </summary>
        private class MasterLink : HardwareInterface
        {
            public MasterLink() : base(CameraHardwareSlots.Master) { }
            public override void StartConnecting() => typeof(HardwareSocketInterface)
                .GetMethod("OnHardwareSocketConnectionChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(this, new object[] { true });
        }

        [Fact]
        public void AMasterCameraConnectingAsTheConnectionStartsIsReportedAsUnconfigured()
        {
            ConditionInfo result = null;

            new Initializer(new FirmwareVersions(), new MasterLink(), true).Start(r => result = r);

            Assert.Equal(ConditionCodes.CameraConfiguration, result?.Condition);
            Assert.Equal(ConditionLocations.UnconfiguredCamera, result?.Location);
        }

        [Fact]
        public void ACameraInApplicationModeWithAValidImageIsBootedAndReconnectsWithSuccess()
        {
            var versions = new FirmwareVersions();
            var status = new byte[] { (byte)BootStatusResponse.BootModeStatusValues.ApplicationMode,
                (byte)versions.CameraVersion, (byte)(versions.CameraVersion >> 8),
                (byte)versions.CameraChecksum, (byte)(versions.CameraChecksum >> 8),
                (byte)versions.CameraChecksum, (byte)(versions.CameraChecksum >> 8) };
            var result = new TaskCompletionSource<ConditionInfo>();
            using (var bootloader = new CameraBootloader(new CameraLink(status), versions))
            {
                bootloader.Start(r => result.TrySetResult(r));
                Assert.True(result.Task.Wait(30000), "the camera boot does not finish");
                Assert.Equal(ConditionCodes.Success, result.Task.Result.Condition);
            }
        }
    }
}
