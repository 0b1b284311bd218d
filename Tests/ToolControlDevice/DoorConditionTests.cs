using System;
using System.Reflection;
using System.Text;
using System.Threading;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// Codes written by the locker hub door steps and the tambour fetch, read back under the names
    /// their consumers check.
    /// </summary>
    public class DoorConditionTests
    {
        [Fact]
        public void ReasonsOfferedAtDoorStepsGiveTheCodesTheirStepsCheck()
        {
            Func<FxDoorOperationCancelReasons, ConditionCodes> convert = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode;

            Assert.Equal(ConditionCodes.Success, convert(FxDoorOperationCancelReasons.NoError));
            // bag reload, delivery, drop-off drawer and drop-off compartment steps
            Assert.Equal(ConditionCodes.DoorTimeout, convert(FxDoorOperationCancelReasons.DoorTimeout));
            Assert.Equal(ConditionCodes.FxDoorOpenedBeforeOperationStarted, convert(FxDoorOperationCancelReasons.OpenStatusMismatch));
            Assert.Equal(ConditionCodes.DoorLeftOpenOnCancel, convert(FxDoorOperationCancelReasons.OpenTooLongError));
            Assert.Equal(ConditionCodes.UserReturnToolButtonClicked, convert(FxDoorOperationCancelReasons.UserReturnToolButton));
            Assert.Equal(ConditionCodes.LockUnlockedEarly, convert(FxDoorOperationCancelReasons.LockedChuteDoorOpen));
            Assert.Equal(ConditionCodes.ProcessCancelled, convert(FxDoorOperationCancelReasons.CancelProcess));
            // an issue's tag scan: the tambour issue takes ToolRequested as the cancel and goes on after Success
            Assert.Equal(ConditionCodes.ToolRequested, convert(FxDoorOperationCancelReasons.ToolReturnedToEmployee));
            Assert.Equal(ConditionCodes.Success, convert(FxDoorOperationCancelReasons.UnableToScanTag));
            // a door failure reported during a locker hub audit
            Assert.Equal(ConditionCodes.LockerDoorNotOpened, convert(FxDoorOperationCancelReasons.Door_Failed));
        }

        [Fact]
        public void FetchReplyAskingForCalibrationGivesTheCodeTheBinFetcherRetriesOn()
        {
            var fetchType = typeof(DoorMonitor).Assembly.GetType("ToolControlDevice.Hardware.RotaryTambour.Commands.FetchBinCommand", true);
            var result = ConditionCodes.Success;
            using (var done = new ManualResetEventSlim(false))
            {
                Action<ConditionCodes, string> callback = (condition, status) => { result = condition; done.Set(); };
                var command = (AbstractDralaNixCommandProvider)Activator.CreateInstance(fetchType,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { callback, 2, 11, 40, 30 }, null);

                Assert.True(command.ProcessResponse(Encoding.ASCII.GetBytes(command.Payload + "-CI")));
                command.Finished();

                Assert.True(done.Wait(30000));
            }

            Assert.Equal(ConditionCodes.CalibrationRequired, result);
        }
    }
}
