using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using Database.DisplayClasses;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CbiBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.Toolbox.Camera_Calibration;
using ToolControlDevice.Hardware.TorqCheck;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// Device hardware code that runs without a device: wrench status replies, command queues, the
    /// portal reader start with no reader present, locker tag scans, CBI board replies and the drop
    /// chute with no motor controller.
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

        /// <summary>
        /// A portal board that acknowledges each send request and each send of at most 40 text
        /// bytes (12 bytes frame the text); a longer send gets no answer.
        /// </summary>
        private class PortalBoard : IHardwareCommandExecuter
        {
            public int DeviceId => 1;
            public event Action ConnectionLostEvent;
            public void SendCommandToDevice(IGenericCommandProvider<HardwareCommands> provider)
            {
                if (provider.GetHardwareCommand() != HardwareCommands.PortalControlSend || provider.GetCommandPayload().Length - 12 <= 40)
                    provider.ProcessResponse(new[] { global::ToolControlDevice.Hardware.PortalControlBoard.HardwareInterface.ACK });
                provider.Finished();
            }
            public void Dispose() { }
        }

        [Fact]
        public void PortalLcdTextOfFourFullLinesWithClearIsAnsweredByTheBoard()
        {
            ConditionInfo result = null;

            new SetLcdTextCommand(new string('x', 80)).Start(new PortalBoard(), r => result = r);

            Assert.Equal(ConditionCodes.Success, result?.Condition);
        }

        [Fact]
        public void DebayeringAnImageOfOddHeightStaysInsideItsPixels()
        {
            // A 31-byte header for 4 x 3 pixels, then the pixels.
            var data = new byte[31 + 12];
            data[1] = 31;
            data[2] = 4;
            data[4] = 3;

            var image = new CalibrationImageDebayered(new CalibrationImage(data, 1));

            Assert.Equal(12, image.ImageData.Length);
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

        [Fact]
        public void LockerScanOfEveryStoredTagIssuesNothingWhateverTheTagCase()
        {
            // The stored list comes ordered by tag the way the database orders it: "E2002" before "e2001".
            var stored = new List<ToolTagStateData>
            {
                new ToolTagStateData { ID = 1, Tag = "E2002" },
                new ToolTagStateData { ID = 2, Tag = "e2001" },
            };

            var results = ToolProcessor.ProcessTools(new RfidReadSet(new[] { "e2001", "E2002" }), stored);

            Assert.Empty(results.ToolsToIssue);
            Assert.Empty(results.ToolsToReturn);
            Assert.Empty(results.UnknownTags);
        }

        [Fact]
        public void CbiDoorNotificationRaisesTheDoorStateOfItsLatch()
        {
            var events = new List<(int latch, bool open)>();
            var provider = new DoorStateChangeEventProvider();
            provider.DoorStateChangedEvent += (latch, open) => events.Add((latch, open));

            provider.CheckResponseForDoorStateChanged(Encoding.ASCII.GetBytes("<Door Open Latch 2>\r"));
            provider.CheckResponseForDoorStateChanged(Encoding.ASCII.GetBytes("<Door Closed Latch 12>\r"));

            Assert.Equal(new List<(int, bool)> { (2, true), (12, false) }, events);
        }

        [Fact]
        public void CbiReplySplitIntoOneByteChunkArrivesWhole()
        {
            var received = new List<string>();
            var cbi = new DralaNixSocketInterface("127.0.0.1");
            cbi.MessageReceived += (command, payload) => received.Add(Encoding.ASCII.GetString(payload));
            var onData = typeof(DralaNixSocketInterface).GetMethod("OnSocketDataReceived", BindingFlags.Instance | BindingFlags.NonPublic);

            onData.Invoke(cbi, new object[] { Encoding.ASCII.GetBytes("O") });
            onData.Invoke(cbi, new object[] { Encoding.ASCII.GetBytes("K\r\n") });
            cbi.Dispose();

            Assert.Equal(new List<string> { "OK\r" }, received);
        }

        [Fact]
        public void DropChuteCommandAfterAFailedDetectionIsNotRejectedAsBusy()
        {
            var controller = new DropChuteDoorController();
            var results = new List<ConditionCodes>();
            using (var done = new SemaphoreSlim(0))
            {
                Action<ConditionInfo> callback = condition => { results.Add(condition.Condition); done.Release(); };

                controller.OpenChute(callback);
                Assert.True(done.Wait(30000));
                controller.CloseChute(callback);
                Assert.True(done.Wait(30000));
            }

            Assert.Equal(new List<ConditionCodes> { ConditionCodes.NoResponseFromHardware, ConditionCodes.NoResponseFromHardware }, results);
        }
    }
}
