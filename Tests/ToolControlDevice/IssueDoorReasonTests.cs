using System;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// Reasons a user picks at an issue's tag scan and at a compartment audit, read back as the codes
    /// the tambour issue and the audit act on.
    /// </summary>
    public class IssueDoorReasonTests
    {
        [Fact]
        public void ReasonsOfferedAtIssueTagScanAndAuditGiveTheCodesTheirStepsCheck()
        {
            Func<FxDoorOperationCancelReasons, ConditionCodes> convert = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode;

            // the tambour issue takes ToolRequested as the cancel and goes on after Success
            Assert.Equal(ConditionCodes.ToolRequested, convert(FxDoorOperationCancelReasons.ToolReturnedToEmployee));
            Assert.Equal(ConditionCodes.Success, convert(FxDoorOperationCancelReasons.UnableToScanTag));
            // a door failure reported during a locker hub audit
            Assert.Equal(ConditionCodes.LockerDoorNotOpened, convert(FxDoorOperationCancelReasons.Door_Failed));
        }
    }
}
