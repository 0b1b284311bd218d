/*
 * Lets the user report why a door operation went wrong by picking one reason from a list, and
 * keeps that reason until it is read or cleared. ShowUserErrorReportingOptions opens a selection
 * dialog built from the configured reasons; the chosen item's id is cast back to the enum and
 * assigned to UserError, whose setter forwards any reason other than NoError to ErrorCallback.
 * Callers read the stored reason through GetUserReportedError, optionally clearing it, and Cancel
 * closes any open dialog and resets the reason without firing the callback. A static mapping turns
 * every handled cancel reason into the condition code that is recorded for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;

using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.LockerHub.FxLocker
{
    /// <remarks>Lets the user report a door operation error by picking one of the selectable reasons, and forwards the
    /// reported reason through the ErrorCallback.</remarks>
    public class FxUserErrorReportingVM
    {
        #region private fields

        /// <summary>
        /// NoError means nothing has been reported; it is also the value that clearing and Cancel
        /// restore.
        /// </summary>
        private FxDoorOperationCancelReasons mUserError = FxDoorOperationCancelReasons.NoError;
        private readonly IDeviceInfo mDeviceInfo;

        /// <summary>
        /// The dialog currently shown, kept so that a new dialog or Cancel can close it first.
        /// </summary>
        private AbstractOverlayVM mUserDialogVM;

        /// <summary>List of user selectable conditions.</summary>
        private readonly List<FxDoorOperationCancelReasons> mSelectableErrors;

        #endregion

        #region public properties

        /// <summary>
        /// Setting the UserError property to NoError only sets the mUserError; will not fire the ErrorCallback.
        /// </summary>
        public FxDoorOperationCancelReasons UserError
        {
            // Reads the stored reason without clearing it or firing the callback.
            get => mUserError;
            // Setting the same non-NoError reason twice fires the callback twice; no change check
            // is made.
            set
            {
                mUserError = value;

                // Fire the event handler only if it is not NoError.
                if (value != FxDoorOperationCancelReasons.NoError)
                {
                    // Runs synchronously on the thread that assigned the value, which for a dialog
                    // pick is whichever thread the dialog's selection callback uses.
                    this.ErrorCallback?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// May be null, in which case reported reasons are only stored.
        /// </summary>
        public Action<FxDoorOperationCancelReasons> ErrorCallback { get; set; }

        #endregion

        #region constructors

        public FxUserErrorReportingVM(IDeviceInfo deviceInfo, 
            List<FxDoorOperationCancelReasons> selectableErrors)
        {
            mDeviceInfo = deviceInfo;
            // The order of this list is the order of the dialog's entries.
            this.mSelectableErrors = selectableErrors;
        }

        #endregion

        #region public methods

        /// <summary>
        /// The returned value is read before any clearing, so a caller gets the reported reason
        /// even when clearError is true; clearing sets NoError and so does not fire the callback.
        /// </summary>
        public FxDoorOperationCancelReasons GetUserReportedError(bool clearError = false)
        {
            var retVal = UserError;

            if (clearError)
            {
                UserError = FxDoorOperationCancelReasons.NoError;
            }

            return retVal;
        }

        /// <summary>
        /// Resetting to NoError here also skips the callback, so a cancelled report is silently
        /// discarded.
        /// </summary>
        public void Cancel()
        {
            this.mUserDialogVM?.HardCancel(OverlayFinishTypes.UserCancel);
            mUserDialogVM = null;
            UserError = FxDoorOperationCancelReasons.NoError;
        }

        public void ShowUserErrorReportingOptions()
        {
            // Closes any dialog still open from an earlier call, so only one selection dialog is
            // shown at a time.
            this.mUserDialogVM?.HardCancel(OverlayFinishTypes.UserCancel);

            // The enum's TypeConverter supplies each entry's text for the current UI culture,
            // while the entry's id is the reason's integer value.
            var fxDoorOperationCancelReasonsConverter = TypeDescriptor.GetConverter(typeof(FxDoorOperationCancelReasons));
            var responseList = mSelectableErrors.Select(se =>
                new SelectableScreenObject((int) se,
                    fxDoorOperationCancelReasonsConverter.ConvertToString(null, CultureInfo.CurrentUICulture,
                        se), false)).ToList();
            // The selection callback receives the picked entries; OnUserErrorSelected casts the id
            // back to the enum, which only works because ids are the enum values themselves.
            mUserDialogVM = new MultiItemSelectVM(mDeviceInfo, GUIStrings.SelectOptionPrompt, responseList,
                OnUserErrorSelected);
            mUserDialogVM.Launch();
        }

        /// <summary>
        /// Every reason listed below has a fixed condition code, and several reasons share one
        /// code; for example, ForceTimeout gives Success and Door_Jammed gives DoorWillNotClose.
        /// </summary>
        public static ConditionCodes ConvertFxDoorOperationCancelReasonToConditionCode(FxDoorOperationCancelReasons reason)
        {
            switch (reason)
            {
                // Open/close condition timeouts, a completed close and no error count as a good door condition.
                case FxDoorOperationCancelReasons.NoError:
                case FxDoorOperationCancelReasons.CloseCompleted:
                case FxDoorOperationCancelReasons.OpenTimeoutDoorOpened:
                case FxDoorOperationCancelReasons.OpenConditionTimeout:
                case FxDoorOperationCancelReasons.CloseConditionTimeout:
                case FxDoorOperationCancelReasons.ForceTimeout:
                    return ConditionCodes.Success;
                // Door faults detected by sensors or interlocks each map to their own specific
                // condition code.
                case FxDoorOperationCancelReasons.CloseInterlockEvenFailure:
                    return ConditionCodes.Door_Failed_To_Close;
                case FxDoorOperationCancelReasons.LightCurtain:
                    return ConditionCodes.Normal_movement_obstruction_lightCurtain;
                case FxDoorOperationCancelReasons.CloseStall:
                    return ConditionCodes.LockerHub_Door_To_High_Or_Too_Lonf_To_Close;
                case FxDoorOperationCancelReasons.OpenStall:
                    return ConditionCodes.LockerHub_Door_To_High_Or_Too_Long_To_Open;
                case FxDoorOperationCancelReasons.PhotoDiode:
                    return ConditionCodes.Normal_movement_obstruction_photoDiode;
                case FxDoorOperationCancelReasons.OpenInterlockEvenFailure:
                    return ConditionCodes.LockerHub_Unknown_Door_Open_Failure;
                case FxDoorOperationCancelReasons.CloseVibrationSensor:
                    return ConditionCodes.LockerHub_Door_Hit_Something_While_Closing;
                case FxDoorOperationCancelReasons.StaffRequested:
                    return ConditionCodes.LockerHub_Staff_Request_Open_Door;
                case FxDoorOperationCancelReasons.StaffRequestedExchange:
                    return ConditionCodes.LockerHub_Staff_Requested_Tool_Exchange;
                case FxDoorOperationCancelReasons.DynamicUpdateFailed:
                    return ConditionCodes.Third_Party_Software_Problem;
                case FxDoorOperationCancelReasons.RandomError:
                    return ConditionCodes.Internal_Device_Value_Error;
                // Every cancel that the user or process asked for is recorded as a plain
                // ProcessCancelled.
                case FxDoorOperationCancelReasons.CancelProcess:
                case FxDoorOperationCancelReasons.AuditedCancel:
                case FxDoorOperationCancelReasons.CancelByCustomerManualToolRemoved:
                case FxDoorOperationCancelReasons.ItemErrorUserAborted:
                case FxDoorOperationCancelReasons.FunctionFullNameUserAborted:
                case FxDoorOperationCancelReasons.UserRequested:
                    return ConditionCodes.ProcessCancelled;
                // Timeouts of any kind, including a blocked door prop, are recorded as
                // DoorTimeout.
                case FxDoorOperationCancelReasons.DoorTimeout:
                case FxDoorOperationCancelReasons.Timeout:
                case FxDoorOperationCancelReasons.WaitAndCloseTimeOut:
                case FxDoorOperationCancelReasons.AutomaticOpenDoorTimeoutExceeded:
                case FxDoorOperationCancelReasons.Door_Prop_Blocked:
                    return ConditionCodes.DoorTimeout;
                // A door found open before the operation started and an open-status mismatch share
                // one code.
                case FxDoorOperationCancelReasons.Incomplete_DoorAlreadyOpen:
                case FxDoorOperationCancelReasons.OpenStatusMismatch:
                    return ConditionCodes.FxDoorOpenedBeforeOperationStarted;
                case FxDoorOperationCancelReasons.OpenTooLongError:
                    return ConditionCodes.DoorLeftOpenOnCancel;
                case FxDoorOperationCancelReasons.UserReturnToolButton:
                    return ConditionCodes.UserReturnToolButtonClicked;
                // Either locked door being found open is recorded as the lock opening early.
                case FxDoorOperationCancelReasons.LockedMainDoorOpen:
                case FxDoorOperationCancelReasons.LockedChuteDoorOpen:
                    return ConditionCodes.LockUnlockedEarly;
                case FxDoorOperationCancelReasons.DoorWontOpen:
                case FxDoorOperationCancelReasons.Door_Failed:
                    return ConditionCodes.LockerDoorNotOpened;
                case FxDoorOperationCancelReasons.DoorWontClose:
                case FxDoorOperationCancelReasons.Door_Jammed:
                    return ConditionCodes.DoorWillNotClose;
                case FxDoorOperationCancelReasons.DoorsClosedNotReading:
                    return ConditionCodes.DoorCloseNotRead;
                case FxDoorOperationCancelReasons.UserReportedProblem:
                    return ConditionCodes.UserReportedProblemWithItem;
                // Alarms, forced openings and manual door openings are all recorded as an
                // unexpected unlock.
                case FxDoorOperationCancelReasons.Alarm:
                case FxDoorOperationCancelReasons.ForcedOpen:
                case FxDoorOperationCancelReasons.ManualDoorOpen:
                    return ConditionCodes.UnexpectedUnlockReported;
                case FxDoorOperationCancelReasons.CabinetCommsLoss:
                    return ConditionCodes.HardwareCommandFailed;
                case FxDoorOperationCancelReasons.NoToolRemovalDetected:
                    return ConditionCodes.MissingExpectedItem;
                case FxDoorOperationCancelReasons.Error:
                    return ConditionCodes.UndefinedError;
                // During an issue's tag scan: a returned tool is the cancel the tambour issue
                // tracks as ToolRequested; an unscannable tag lets the issue go on.
                case FxDoorOperationCancelReasons.ToolReturnedToEmployee:
                    return ConditionCodes.ToolRequested;
                case FxDoorOperationCancelReasons.UnableToScanTag:
                    return ConditionCodes.Success;
                // A reason with no case here throws NotImplementedException carrying the reason's
                // name, so each new enum value needs a case.
                default:
                    throw new System.NotImplementedException(reason.ToString());
            }
        }

        /// <summary>
        /// Only the first picked entry counts; a null or empty list leaves the stored reason
        /// unchanged.
        /// </summary>
        private void OnUserErrorSelected(List<IScreenObject> responseList)
        {
            if (responseList?.Count > 0)
            {
                this.UserError = (FxDoorOperationCancelReasons)responseList.First().Id;
            }
        }
        #endregion
    }
}
