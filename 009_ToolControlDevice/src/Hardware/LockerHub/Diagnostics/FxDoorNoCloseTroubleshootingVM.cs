/*
 * Guides a technician through a locker door that will not close: pick the door (or use a given
 * address), read its plunger sensor expecting open, check the key slot, have the door held shut
 * and read the sensor again, then open the latch and monitor for the close, and finally ask
 * whether the door stayed closed. Each step adds a row through AddNewTestHeader, and each hardware
 * or dialog callback starts the next step, so control moves through a chain of callbacks rather
 * than one method. Every ending finishes mCurrentMonitor and sets ProcessActive to false, and most
 * endings also add a Complete summary row. The device is switched to Diagnostics mode on
 * construction and back to Normal in OnFinished.
 */
using Common;
using GuiShared;
using GuiShared.Diagnostics;
using GuiShared.Device.Hardware.Interfaces;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.LockerHub.Diagnostics
    {
    public class FxDoorNoCloseTroubleshootingVM : AbstractDiagnosticsVM
        {
        /// <summary>
        /// Every sensor read goes through HardwareLayer.DoorControlInterface, the same path
        /// PreConditionCheck tests for null.
        /// </summary>
        private readonly ILockerHubMainHw mLockerHubHardware;
        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// Null until a door is picked or passed to the constructor; every step after selection
        /// reads .Value, so those steps can only run once this is set.
        /// </summary>
        private int? mProblemAddress;
        /// <summary>
        /// Set only when the technician reports the key slot as horizontal; it changes nothing but
        /// the final summary text, and a restart clears it.
        /// </summary>
        private bool mUserReportedUnlockedWithKey;
        /// <summary>
        /// Invoked with null in OnFinished, after the base class has finished.
        /// </summary>
        private readonly Action<object> mCallback;

        /// <summary>
        /// The row that UpdateDetails and Finish calls go to; each AddNewTestHeader replaces it, so
        /// the ending branches read its Location before adding the Complete row to keep the same
        /// location.
        /// </summary>
        private DiagnosticTestMonitor mCurrentMonitor;

        /// <summary>
        /// The subtitle is the location name, cut to 50 characters plus "..." when longer, followed
        /// by the serial number in parentheses; a 60-character name becomes its first 50
        /// characters, "...", then " (serial)".
        /// </summary>
        public FxDoorNoCloseTroubleshootingVM(IDeviceInfo info, ILockerHubMainHw lockerHubHardware, Action<object> callback, int? problemAddress = null) : base(GUIStrings.Diagnostics + ": " + GUIStrings.FxDoorWontCloseDiagnosticsTitle, info, (info.DeviceLocation.Name.Length > 50 ? info.DeviceLocation.Name.Substring( 0, 50 ) + "..." : info.DeviceLocation.Name) + " (" + info.Device.SerialNumber + ")", false)
            {
            mDeviceInfo = info;
            mLockerHubHardware = lockerHubHardware;
            mCallback = callback;
            mProblemAddress = problemAddress;
            // The ▶ item restarts the whole flow through RestartProcessCommandExecute.
            mMenuOptionsCollection.Add(new MainMenuItem("▶", ConstructTestCommand(() => RestartProcessCommandExecute(), ConditionLocations.LOCG_1009, true), false));
            // Published here and undone in OnFinished, so the device stays in Diagnostics mode for
            // the whole lifetime of this view model.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
            }

        /// <summary>
        /// Fails with InitializationErrorPreventsOperation when the hub, its hardware layer or its door control interface is
        /// null, since every step below sends commands through that interface.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ILockerHubMainHw lockerHubHardware)
            {
            return lockerHubHardware?.HardwareLayer?.DoorControlInterface == null ? new ConditionInfo(ConditionCodes.InitializationErrorPreventsOperation, ConditionLocations.LOCG_945) : new ConditionInfo(ConditionCodes.Success, ConditionLocations.LOCG_945);
            }

        /// <summary>
        /// Clears the address even when one was passed to the constructor, so a restart always goes
        /// back to the door picker.
        /// </summary>
        private void RestartProcessCommandExecute()
            {
            mProblemAddress = null;
            mUserReportedUnlockedWithKey = false;
            ClearTestItems();
            Activate();
            }

        public override void Activate()
            {
            // An address passed to the constructor skips the picker and goes straight to the first
            // sensor read.
            UpdateTestInfo();
            ProcessActive = true;
            if( mProblemAddress.HasValue )
                RequestProblemDoorOpenState();
            else
                new FxLocker.FxDoorPickerVM( mDeviceInfo, OnProblemDoorSelected, GUIStrings.Select + ": " + GUIStrings.FxDoorWontCloseDiagnosticsTitle, true ).Launch();
            }

        protected override void OnFinished()
            {
            // The end event is written to the log before the mode goes back to Normal and before
            // the caller's callback runs.
            mDeviceInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.DiagnosticsModeEnded( Info.EventInfo, "Door won't close Diagnostics" ));
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish( DeviceOperatingModes.Normal );
            base.OnFinished();
            mCallback?.Invoke(null);
            }

        /// <summary>
        /// Each call starts a fresh row and makes it current; details are added only when given.
        /// </summary>
        private void AddNewTestHeader(ConditionLocations location, string header, string details = null)
            {
            mCurrentMonitor = new DiagnosticTestMonitor( 0, header, location, false, false );
            AddTestItem( mCurrentMonitor );
            if( details != null )
                mCurrentMonitor.UpdateDetails( details );
            }

        /// <summary>
        /// A null address means the picker was cancelled, and the flow ends with ProcessCancelled without
        /// touching hardware.
        /// </summary>
        private void OnProblemDoorSelected( int? problemDoorAddress )
            {
            if( problemDoorAddress.HasValue )
                {
                Log.Write($"User selected {problemDoorAddress.Value} as stuck door latch");
                mProblemAddress = problemDoorAddress.Value;
                RequestProblemDoorOpenState();
                }
            else
                {
                Log.Write("User did not select stuck door latch");
                // A cancelled pick leaves a single Cancelled row, with no Complete row after it.
                AddNewTestHeader( ConditionLocations.LOCG_948, GUIStrings.Cancelled, GUIStrings.UserSelected + ": " + GUIStrings.None );
                mCurrentMonitor.Finish( ConditionCodes.ProcessCancelled );
                ProcessActive = false;
                }
            }

        /// <summary>
        /// The heading records the chosen latch and that the plunger sensor is being polled; the
        /// answer arrives in OnRequestProblemDoorOpenStateResult.
        /// </summary>
        private void RequestProblemDoorOpenState()
            {
            AddNewTestHeader( ConditionLocations.LOCG_948, $"{GUIStrings.UserSelected}: {GUIStrings.Latch} {mProblemAddress.Value}", GUIStrings.PollingHardware + ": " + GUIStrings.FxDoorPlungerSensor);
            mLockerHubHardware.HardwareLayer.DoorControlInterface.SendCommandToDevice( new GetDoorOpenStatusCommand( mProblemAddress.Value, false, OnRequestProblemDoorOpenStateResult ) );
            }

        /// <summary>
        /// A door that will not close is expected to read open here; only an open reading lets the
        /// flow go on to the key check.
        /// </summary>
        private void OnRequestProblemDoorOpenStateResult( GuiShared.Device.Hardware.CommandResults result, bool isOpen )
            {
            if( result == GuiShared.Device.Hardware.CommandResults.Success )
                {
                if( isOpen )
                    {
                    mCurrentMonitor.UpdateDetails(GUIStrings.FxDoorPlungerSensor + " " + GUIStrings.Open);
                    AddNewTestHeader( ConditionLocations.LOCG_947, GUIStrings.CheckingFor + ": " + EnumStrings.ToolStatuses_UnlockedWithKey);
                    mCurrentMonitor.UpdateDetails(GUIStrings.UserPrompt + ": " + GUIStrings.CheckKeySlotOrientationPrompt);
                    // The answer goes to OnIsLatchProperlyLockedResult, which treats true as
                    // Vertical (locked) and false as Horizontal (unlocked).
                    new DialogOverlayVM( GUIStrings.CheckKeyHoleProblemDoor + "\n" + GUIStrings.CheckKeySlotOrientationPrompt, mDeviceInfo, OnIsLatchProperlyLockedResult, GUIStrings.Vertical, GUIStrings.Horizontal ).Launch();
                    }
                else
                    {
                    // A closed reading ends the flow with SensorReportingWrongValue. The sensor row is finished
                    // first, then a Complete row repeats the reading with hints: wrong door
                    // chosen, plunger not moving through its full range, or a faulty sensor if the
                    // door really is open.
                    mCurrentMonitor.UpdateDetails(GUIStrings.FxDoorPlungerSensor + ": " + GUIStrings.Closed );
                    mCurrentMonitor.UpdateDetails(GUIStrings.TestAssumesDoorIsOpen);
                    mCurrentMonitor.Finish( ConditionCodes.SensorReportingWrongValue );
                    AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete );
                    mCurrentMonitor.ReplaceDetails( GUIStrings.FxDoorPlungerSensor + ": " + GUIStrings.Closed );
                    mCurrentMonitor.UpdateDetails(GUIStrings.TestAssumesDoorIsOpen);
                    mCurrentMonitor.UpdateDetails(GUIStrings.MakeSureCorrectDoorSelected);
                    mCurrentMonitor.UpdateDetails(GUIStrings.CheckPlungerFullRange);
                    mCurrentMonitor.UpdateDetails(GUIStrings.MakeSureDoorIsOpen);
                    mCurrentMonitor.UpdateDetails(GUIStrings.CorrectDoorStateMeansBadPlungerSensor);
                    mCurrentMonitor.Finish( ConditionCodes.SensorReportingWrongValue );
                    ProcessActive = false;
                    }
                }
            else
                {
                mCurrentMonitor.UpdateDetails( GUIStrings.Error + ": " + GUIStrings.FxDoorPlungerSensor);
                // FatalError maps to HardwareCommandTimeout and any other non-success result maps to HardwareCommandFailed. The
                // same code finishes both the sensor row and the Complete row.
                var condition = result == GuiShared.Device.Hardware.CommandResults.FatalError ? ConditionCodes.HardwareCommandTimeout : ConditionCodes.HardwareCommandFailed;
                mCurrentMonitor.Finish( condition );
                AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete, GUIStrings.Error + ": " + GUIStrings.FxDoorPlungerSensor);
                mCurrentMonitor.Finish( condition );
                ProcessActive = false;
                }
            }

        /// <summary>
        /// Locked goes straight to the hold-and-release step; unlocked first asks the technician to
        /// lock the door with the key.
        /// </summary>
        private void OnIsLatchProperlyLockedResult( bool isLocked )
            {
            Log.Write("User reported: door is " + (isLocked ? "locked" : "unlocked"));
            mCurrentMonitor.UpdateDetails(GUIStrings.UserSelected + ": " + (isLocked ? GUIStrings.Vertical + " (" + GUIStrings.Locked + ")" : GUIStrings.Horizontal + " (" + GUIStrings.Unlocked + ")"));
            if( isLocked )
                HaveUserCloseDoor();
            else
                {
                mCurrentMonitor.UpdateDetails(GUIStrings.UserPrompt + ": " + GUIStrings.LockWithKeyPrompt);
                // Remembered so a resolved summary can name locking the door as part of the fix.
                mUserReportedUnlockedWithKey = true;
                new DialogOverlayVM( GUIStrings.UnlockedIndicator + "\n" + GUIStrings.LockWithKeyPrompt, mDeviceInfo, OnUserContinueAfterToldToLockDoor, GUIStrings.OK, GUIStrings.Cancel ).Launch();
                }
            }

        /// <summary>
        /// Continue (true) joins the same path as a locked key slot.
        /// </summary>
        private void OnUserContinueAfterToldToLockDoor( bool userContinue )
            {
            Log.Write("User selected " + (userContinue ? "continue" : "cancel"));
            if( userContinue )
                HaveUserCloseDoor();
            else
                {
                // Cancelling after being told to lock with the key ends the flow as a user cancel
                // (ProcessCancelled) on both rows.
                mCurrentMonitor.Finish( ConditionCodes.ProcessCancelled );
                AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete, GUIStrings.LockWithKeyPrompt );
                mCurrentMonitor.Finish( ConditionCodes.ProcessCancelled );
                ProcessActive = false;
                }
            }

        private void HaveUserCloseDoor()
            {
            // New LOCG_949 row for the cycling stage, opened with the hold-then-release
            // instruction.
            AddNewTestHeader( ConditionLocations.LOCG_949, GUIStrings.CyclingSolenoid, GUIStrings.UserPrompt + ": " + GUIStrings.StuckLatchDoorHoldThenReleasePrompt );
            // The buttons here are Cancel first and OK second, and the callback treats true as
            // cancel.
            new DialogOverlayVM($"{GUIStrings.StuckLatchDoorHoldThenReleasePrompt}\n{GUIStrings.PressOkWhenReadyOrWaitForTimeout}", mDeviceInfo, OnUserIsManuallyClosingDoor, GUIStrings.Cancel, GUIStrings.OK, 10 ).Launch();
            }

        /// <summary>
        /// Cancel finishes both rows with ProcessCancelled; anything else reads the sensor while
        /// the door is held shut.
        /// </summary>
        private void OnUserIsManuallyClosingDoor( bool cancelIfTrue )
            {
            if( cancelIfTrue )
                {
                    mCurrentMonitor.UpdateDetails(GUIStrings.UserSelected + ": " + GUIStrings.Cancel);
                    mCurrentMonitor.Finish( ConditionCodes.ProcessCancelled );
                    AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete, GUIStrings.Cancelled );
                    mCurrentMonitor.Finish( ConditionCodes.ProcessCancelled );
                    ProcessActive = false;
                }
            else
                ConfirmDoorReadsClosedWhenUserHoldingItClosed();
            }

        /// <summary>
        /// Same command and address as the first read, but the result goes to a different handler,
        /// which now expects closed.
        /// </summary>
        private void ConfirmDoorReadsClosedWhenUserHoldingItClosed()
            {
            mCurrentMonitor.UpdateDetails(GUIStrings.PollingHardware + ": " + GUIStrings.FxDoorPlungerSensor);
            mLockerHubHardware.HardwareLayer.DoorControlInterface.SendCommandToDevice( new GetDoorOpenStatusCommand( mProblemAddress.Value, false, OnConfirmDoorReadsClosedWhenUserHoldingItClosedResult ) );
            }

        private void OnConfirmDoorReadsClosedWhenUserHoldingItClosedResult( GuiShared.Device.Hardware.CommandResults result, bool isOpen )
            {
            if( result == GuiShared.Device.Hardware.CommandResults.Success )
                {
                // A closed reading moves on to TellUserToReleaseDoorAndCycleLatch with the release
                // prompt followed by the wait prompt formatted with 5.
                mCurrentMonitor.UpdateDetails(GUIStrings.FxDoorPlungerSensor + ": " + ( isOpen ? GUIStrings.Open : GUIStrings.Closed) );

                // An open reading while the door is held shut points at the plunger sensor
                // (DoorCloseNotRead), and the flow stops before cycling the latch.
                if( isOpen )
                    {
                    mCurrentMonitor.Finish( ConditionCodes.DoorCloseNotRead );
                    AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete, GUIStrings.FxDoorPlungerSensor + ": " + GUIStrings.Open );
                    mCurrentMonitor.UpdateDetails(GUIStrings.HoldDoorClosedReminder);
                    mCurrentMonitor.UpdateDetails(GUIStrings.Options + ": " + GUIStrings.Retry + ", " + GUIStrings.Troubleshoot + " " + GUIStrings.FxDoorPlungerSensor);
                    mCurrentMonitor.Finish( ConditionCodes.DoorCloseNotRead );
                    ProcessActive = false;
                    }
                else
                    TellUserToReleaseDoorAndCycleLatch(GUIStrings.StuckLatchReleaseDoorPrompt + "  " + string.Format(GUIStrings.WaitFormattedSecondsAndThenCloseDoor, 5 ) );
                }
            else
                {
                mCurrentMonitor.ReplaceDetails( GUIStrings.Error + ": " + GUIStrings.FxDoorPlungerSensor);
                // Same mapping as the first read: FatalError gives HardwareCommandTimeout, any
                // other failure gives HardwareCommandFailed.
                var condition = result == GuiShared.Device.Hardware.CommandResults.FatalError ? ConditionCodes.HardwareCommandTimeout: ConditionCodes.HardwareCommandFailed;
                mCurrentMonitor.Finish( condition );
                AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete, GUIStrings.Error);
                mCurrentMonitor.Finish( condition );
                ProcessActive = false;
                }
            }

        /// <summary>
        /// Hands the door and the instructions to DoorOperations.OpenDoorAndMonitor, whose outcome
        /// comes back in OnOpenDoorAndWaitForCloseResult.
        /// </summary>
        private void TellUserToReleaseDoorAndCycleLatch( string userInstructions )
            {
            mCurrentMonitor.UpdateDetails(GUIStrings.CyclingSolenoid);
            // Monitoring stops on the door closing, an error or a cancel. The outcome comes back
            // as a condition code, where Success means the door was closed.
            DoorOperations.OpenDoorAndMonitor( mDeviceInfo, mProblemAddress.Value, userInstructions, new List<FxDoorOperationCancelReasons>()
                {
                    FxDoorOperationCancelReasons.DoorsClosedNotReading,
                    FxDoorOperationCancelReasons.Error,
                    FxDoorOperationCancelReasons.CancelProcess
                }, OnOpenDoorAndWaitForCloseResult, string.Empty, null );
            }

        /// <summary>
        /// Success asks whether the door stayed closed; any other code ends the flow.
        /// </summary>
        private void OnOpenDoorAndWaitForCloseResult( ConditionCodes result )
            {
            if( result == ConditionCodes.Success ) // = Door was closed
                {
                mCurrentMonitor.UpdateDetails(GUIStrings.FxDoorPlungerSensor + ": " + GUIStrings.Closed );
                mCurrentMonitor.UpdateDetails(GUIStrings.UserPrompt + ": " + GUIStrings.DidDoorStayClosedPrompt);
                new DialogOverlayVM( GUIStrings.DidDoorStayClosedPrompt, mDeviceInfo, OnAskUserIfDoorStayedClosedResponse ).Launch();
                }
            else
                {
                // LockerDoorNotOpened is reported as a failure to open the latch, with a reminder to release
                // the door. Any other code is reported as a door-closing error.
                if( result == ConditionCodes.LockerDoorNotOpened )
                    mCurrentMonitor.UpdateDetails(GUIStrings.Error + ": " + GUIStrings.Opening + " " + GUIStrings.Latch);
                else
                    mCurrentMonitor.UpdateDetails(GUIStrings.Error + ": " + GUIStrings.Closing + " " + GUIStrings.Door);
                // The code returned by the door operation finishes both the stage row and the
                // Complete row unchanged.
                mCurrentMonitor.Finish( result );
                AddNewTestHeader( mCurrentMonitor.Location, GUIStrings.Complete );
                if( result == ConditionCodes.LockerDoorNotOpened )
                    mCurrentMonitor.UpdateDetails(GUIStrings.ReleaseDoorReminder);
                mCurrentMonitor.UpdateDetails(GUIStrings.CheckPlungerFullRange);
                mCurrentMonitor.UpdateDetails(GUIStrings.Options + ": " + GUIStrings.Retry + ", " + GUIStrings.Troubleshoot + " " + GUIStrings.FxDoorPlungerSensor + ", " + GUIStrings.Troubleshoot + " " + GUIStrings.Latch);
                mCurrentMonitor.Finish( result );
                ProcessActive = false;
                }
            }

        /// <summary>
        /// The technician's answer sets the final code for both rows: true gives Success, false
        /// gives DoorWillNotClose.
        /// </summary>
        private void OnAskUserIfDoorStayedClosedResponse( bool isSuccess )
            {
            if( isSuccess )
                mCurrentMonitor.UpdateDetails(GUIStrings.UserSelected + ": " + GUIStrings.IssueResolved);
            else
                mCurrentMonitor.UpdateDetails(GUIStrings.UserSelected + ": " + GUIStrings.FxDoorWontCloseDiagnosticsTitle);
            // The final answer is the technician's own report: resolved gives Success, otherwise
            // DoorWillNotClose. The summary row uses LOCG_950 instead of the previous row's location.
            mCurrentMonitor.Finish( isSuccess ? ConditionCodes.Success : ConditionCodes.DoorWillNotClose);
            AddNewTestHeader( ConditionLocations.LOCG_950, GUIStrings.Complete );
            // With the key flag set, a resolved summary reads IssueResolved: Locking Door /
            // CyclingSolenoid; without it, IssueResolved: CyclingSolenoid; an unresolved one reads
            // ErrorNotCleared.
            mCurrentMonitor.UpdateDetails(isSuccess ? GUIStrings.IssueResolved + ": " + (mUserReportedUnlockedWithKey ? GUIStrings.Locking + " " + GUIStrings.Door + " / " : string.Empty) + GUIStrings.CyclingSolenoid : GUIStrings.ErrorNotCleared);
            mCurrentMonitor.Finish( isSuccess ? ConditionCodes.Success : ConditionCodes.DoorWillNotClose);
            ProcessActive = false;
            }
        }
    }
