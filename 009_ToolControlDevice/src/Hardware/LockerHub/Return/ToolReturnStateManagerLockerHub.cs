using Common;
using Database;
using Database.DisplayClasses;
using System;
using System.Threading;
using System.Transactions;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    // ReSharper disable once InconsistentNaming
    internal class ToolReturnStateManagerLockerHub : AbstractToolReturnStateManager
    {
        public ToolReturnStateManagerLockerHub(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, System.Collections.Generic.List<ToolDisplay> preSelectedReturnList = null, bool preSelectedSingleToolReturnAlreadyScanned = false) 
            : base(info, toolDisplayCache, targetEmployee, preSelectedReturnList, preSelectedSingleToolReturnAlreadyScanned)
        {
        }
        /// <summary>
        /// Opens the compartment, waits for the door to be closed, and returns how that went. The
        /// calling thread blocks until a door callback sets the event, so it must never be the
        /// thread that runs those callbacks.
        /// </summary>
        protected override ConditionInfo ReturnToolToBin()
        {
            ConditionCodes result = ConditionCodes.Exception; // Default; no exception thrown or tool bin

            // The event joins the callback-driven door flow back to this synchronous method. Every
            // callback path has to call Set, or WaitOne below never returns.
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                int compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber; // Can't use using in a lambda as this would cause it to dispose too early

                // The door opens only once the LED indication step calls back, so all further work
                // happens inside this lambda.
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                {
                    // Open device:
                    DoorOperations.OpenDoorAndMonitor(
                        mInfo,
                        compartmentAddress,
                        GUIStrings.ReturnToolCloseDoor,
                        new System.Collections.Generic.List<FxDoorOperationCancelReasons>
                        {
                            FxDoorOperationCancelReasons.DoorWontClose,
                            FxDoorOperationCancelReasons.CabinetCommsLoss,
                            FxDoorOperationCancelReasons.NoToolRemovalDetected
                        },
                        r =>
                        {
                            // A door left open is not the end of the return. The user is made to
                            // close it first, and the original failure code is kept as the result
                            // afterwards.
                            if (r == ConditionCodes.UserClosedDoorFailure)
                            {
                                // The result and Set come from the close-door continuation, so the
                                // caller stays blocked until the user has dealt with the door.
                                MakeUserCloseDoorThenProceed(compartmentAddress, GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".", ConditionCodes.UserClosedDoorFailure, ConditionLocations.ProcessToolReturnSelect, mCurrentReturnSelection, condition => { result = r; resetEvent.Set(); });
                            }
                            else
                            {
                                result = r;
                                resetEvent.Set();
                            }
                        },
                        null,
                        mCurrentReturnSelection);
                });

                // Wait here until done:
                resetEvent.WaitOne();
            }

            // Exception is only logged here if no callback wrote a result before Set was called.
            Log.Write("ReturnToolToBin result = " + result);
            // Note: Editing state, as established in StartReturnTask, is passed in the ConditionReturn, not here:
            return new ConditionInfo(result, ConditionLocations.ProcessToolReturnSelect);
        }

        /// <summary>
        /// This is like ReturnToolToBin, but a status screen is shown while the door is watched.
        /// Every exit from the monitor callback must both set the result and release the status
        /// screen.
        /// </summary>
        protected override ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            // This stays Exception unless a callback path overwrites it before signalling.
            ConditionCodes result = ConditionCodes.Exception; // Default; no exception thrown or tool bin
            using (ManualResetEvent resetEvent = new ManualResetEvent(false))
            {
                DoorOperations.LedIndicateOpenDoor(mInfo, compartmentAddress, () =>
                {
                    // Open device:
                    DoorOperations.OpenDoorAndMonitor(mInfo, compartmentAddress, mDiagnosticsHandler, (update, itemHighlighterVm) =>
                    {
                        // Anything thrown inside the monitor callback is caught, so the event is
                        // still set and the waiting thread is never left blocked.
                        try
                        {
                            switch (update.UserReportedError)
                            {
                                // None means no user-reported error. Monitoring keeps going until
                                // the task reports success.
                                case FxDoorOperationCancelReasons.NoError:
                                {
                                    // Signalling first lets the waiting caller record the success
                                    // to the database. The status screen is then closed here, from
                                    // inside the same callback.
                                    if (update.TaskSuccessful)
                                    {
                                        // The final result needs to be stored in the instance var and the ManualResetEvent must be .Set() so that ReturnToolToBinWithCustomChecks
                                        // continues the return flow and records the result to the db.  But then we need to remain in this flow for a bit, until
                                        // the status screen is closed and all of the other user affecting info is set - i.e. which slot to take the user to on the
                                        // GUI, which slot to flash lights at, etc.  If any of those tasks throw an exception they need to be caught, inform the 
                                        // user, and still return the final successful result so that the tool is as though it was put in the bin like normal.
                                    
                                        ResultWithStatusScreen(ConditionCodes.Success);
                                        // Returning false ends monitoring, and returning true
                                        // keeps it going.
                                        return false; // stop monitor
                                    }
                                    else
                                    {
                                        // The task has not finished yet and there is no error, so
                                        // monitoring continues.
                                        return true;
                                    }
                                }
                                // The status screen is cancelled right away, while the result
                                // waits until the user has closed the door. The result is the
                                // converted cancel reason, not a success.
                                case FxDoorOperationCancelReasons.DoorWontClose:
                                {
                                    MakeUserCloseDoorThenProceed(
                                        compartmentAddress,
                                        GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ".",
                                        ConditionCodes.UserClosedDoorFailure,
                                        ConditionLocations.ProcessToolReturnSelect,
                                        mCurrentReturnSelection, 
                                        condition => { result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError); resetEvent.Set(); });
                                    // This runs before the close-door prompt finishes, so the
                                    // status overlay does not stay on top of it.
                                    statusConfirmVM.HardCancel(OverlayFinishTypes.HardCancel);
                                    return false; // No overlays to dispose
                                }
                                // Any other cancel reason, such as a comms loss or no removal
                                // detected, is turned into its matching condition code and ends
                                // the flow.
                                default:
                                {
                                    ResultWithStatusScreen(FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(update.UserReportedError));
                                    return false; // No overlays to dispose
                                }
                            }

                            // The order is store the result, signal, then close the status screen.
                            // Setting the result before Set makes sure the waiting thread reads
                            // the final value.
                            void ResultWithStatusScreen(ConditionCodes finalResult)
                            {
                                result = finalResult;
                                resetEvent.Set();
                                statusConfirmVM.HardCancel(OverlayFinishTypes.HardCancel);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Write(e);
                            result = ConditionCodes.Exception;
                            resetEvent.Set();
                            statusConfirmVM.HardCancel(OverlayFinishTypes.HardCancel);
                            return false; // No overlays to dispose
                        }
                    });
                });
                // Wait here until done:
                resetEvent.WaitOne();
            }
            Log.Write("ReturnToolToBinWithStatusScreen result = " + result);
            // Note: Editing state, as established in StartReturnTask, is passed in the ConditionReturn, not here:
            return new ConditionInfo(result, ConditionLocations.ProcessToolReturnStatus);
        }

        /// <summary>
        /// These are the door errors that this hardware lets the user report on the status screen.
        /// The list matches the cancel reasons passed to the monitor in ReturnToolToBin.
        /// </summary>
        protected override System.Collections.Generic.List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            return new System.Collections.Generic.List<FxDoorOperationCancelReasons>
                   {
                       FxDoorOperationCancelReasons.DoorWontClose,
                       FxDoorOperationCancelReasons.CabinetCommsLoss,
                       FxDoorOperationCancelReasons.NoToolRemovalDetected
                   };
        }
    }
}
