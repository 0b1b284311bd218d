using System;
using System.Collections.Generic;
using System.Threading;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.TorqCheck;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// Device hardware code that runs without a device: wrench status replies, command queues and
    /// the portal reader start with no reader present.
    /// </summary>
    public class HardwareTests
    {
        /// <summary>
        /// A board that answers every command at once with the given result.
        /// </summary>
        private class FakeBoard : IHardwareCommandExecuter
        {
            private readonly bool mSucceed;
            public FakeBoard(bool succeed) { mSucceed = succeed; }
            public int DeviceId => 1;
            public event Action ConnectionLostEvent;
            public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
            {
                provider.ProcessResponse(new byte[] { 0, (byte)(mSucceed ? HardwareResponseCodes.Success : HardwareResponseCodes.OutsideValidBounds) });
                provider.Finished();
            }
            public void Dispose() { }
        }

        [Fact]
        public void TorqCheckStatusReplyGivesOneBasedTargetModeAndUnits()
        {
            var status = CurrentStatus.Parse("#1,12.5, 3.0, OK, 25, 1, 1, 2, 4, 1  \r\n");

            Assert.Equal("12.5", status.TorqueResult);
            Assert.True(status.Click);
            Assert.Equal(Units.cN_m, status.Units);
            Assert.Equal(5, status.TargetNum);
            Assert.Equal(Modes.Click, status.Mode);
            Assert.Null(CurrentStatus.Parse("OK\r\n"));
        }

        [Fact]
        public void GatheredQueuesReportTheFailureOnlyAfterEveryQueueFinished()
        {
            var results = new List<ConditionInfo>();
            var queues = new MultiHardwareCommandQueues(new List<HardwareCommandQueue>
            {
                new HardwareCommandQueue(new FakeBoard(true), ConditionLocations.Default, new List<IHardwareCommandProvider> { new SetAuditImageOptionsCommand(ImageStorageOptions.BackViews) }),
                new HardwareCommandQueue(new FakeBoard(false), ConditionLocations.Default, new List<IHardwareCommandProvider> { new SetAuditImageOptionsCommand(ImageStorageOptions.BackViews) }),
            });

            queues.QueuesFinishedWithGatheredErrors(results.Add);

            Assert.Single(results);
            Assert.Equal(ConditionCodes.DeviceError, results[0].Condition);
        }

        [Fact]
        public void ACommandAnsweredWhileItIsSentIsNeitherResentNorFailed()
        {
            int sends = 0;
            bool failed = false;
            using (var retryer = new CommunicationRetryer(2))
            {
                retryer.SendCommandWithRetry(() => { Interlocked.Increment(ref sends); retryer.CommandWasSuccessful(); }, () => failed = true, 100, "cmd");
                Thread.Sleep(600);

                Assert.Equal(1, Volatile.Read(ref sends));
                Assert.False(failed);
            }
        }

        [Fact]
        public void TipProcessContinueAndLogoutCompleteButStartedDoesNot()
        {
            Assert.True(TipProcessTransitions.Continue.IsComplete());
            Assert.True(TipProcessTransitions.Logout.IsComplete());
            Assert.False(TipProcessTransitions.Started.IsComplete());
        }
    }
}
