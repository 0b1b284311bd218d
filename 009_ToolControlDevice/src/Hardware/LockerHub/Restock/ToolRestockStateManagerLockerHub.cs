/*
 * Carries out the locker-hub part of restocking one compartment. It lights the compartment, opens
 * and monitors its door, and blocks the calling thread until the door-monitor callback records a
 * condition code. Only the doors-closed-not-reading error is offered as a user-reportable problem
 * here.
 */
using System.Collections.Generic;
using System.Threading;
using Common;
using Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Restock
{
    public class ToolRestockStateManagerLockerHub : AbstractToolRestockStateManager
    {
        public ToolRestockStateManagerLockerHub(IDeviceInfo info, ToolDisplayCache toolDisplayCache) : base(info, toolDisplayCache)
        { }

        protected override List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.DoorsClosedNotReading };
        }

        protected override ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            ConditionCodes result = ConditionCodes.UnableToReleaseTool_Unspecified;
            // The event lets the asynchronous door callback hand its outcome to this method.
            // WaitOne below holds the restock step until a result has been stored.
            using (var resetEvent = new ManualResetEvent(false))
            {
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress,
                    () => DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, mDiagnosticsHandler,
                        (update, a) =>
                    {
                        try
                        {
                            switch (update.UserReportedError)
                            {
                                case FxDoorOperationCancelReasons.NoError:
                                    // With no reported error, only a successful update finishes
                                    // the step. An unsuccessful update leaves the event unset.
                                    if (update.TaskSuccessful)
                                    {
                                        finishMethod(ConditionCodes.Success);
                                        return false;
                                    } // else keep looking
                                      return true;
                                case FxDoorOperationCancelReasons.DoorsClosedNotReading:
                                case FxDoorOperationCancelReasons.DoorWontClose:
                                    // For a door that reads badly or won't close, the user is
                                    // first guided to remove the tool and close the door. Only
                                    // when that flow calls back is the result taken from the
                                    // reported error and the event released. Meanwhile the restock
                                    // panel is cancelled and monitoring stops.
                                    MakeUserCloseDoorThenProceed(compartmentAddress,
                                        $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.",
                                        ConditionCodes.Repeat_RetakePhotos, ConditionLocations.HL_LSM_AbstractAuditStateManager_MakeUserCloseDoorThenProceed,
                                        mCurrentRestockSelection,
                                        condition =>
                                        {
                                            result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(
                                                update.UserReportedError);
                                            resetEvent.Set();
                                        });
                                    statusConfirmVM.HardCancel(); // Manually go.  Need to kill multi-restock screen to clear callback members.  Launching other will overwrite
                                    return false;
                                default:
                                    // Any other reported error is converted straight to a
                                    // condition code and ends the step.
                                    finishMethod(FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(
                                        update.UserReportedError));
                                    return false;
                            }
                        }
                        catch (System.Exception e)
                        {
                            Log.Write(e);
                            // An exception finishes with an unspecified failure, so WaitOne is
                            // released and does not block forever.
                            finishMethod(ConditionCodes.UnableToReleaseTool_Unspecified);
                            return false;
                        }

                        // Makes the final ConditionCode from the async update method available
                        // to the body here.
                        void finishMethod(ConditionCodes finalResult)
                        {
                            // This says we did get an inner result back.
                            result = finalResult;
                            // Unfreeze the restock method.
                            resetEvent.Set();
                            // Close this screen with the tools.
                            statusConfirmVM.HardCancel();
                        }
                    })
                );
                resetEvent.WaitOne();
            }
            Log.Write($"ReturnToolToBinWithStatusScreen result = {result}");

            return new ConditionInfo(result, ConditionLocations.ToolRestockStateManagerLockerHub_RestockBinWithStatusScreenHwSpecific);
        }
    }
}
