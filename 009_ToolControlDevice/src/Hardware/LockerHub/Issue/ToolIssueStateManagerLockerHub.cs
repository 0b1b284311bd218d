/*
 * Runs the door phase of an issue on the locker hub and reports the outcome through a
 * ConditionInfo callback. First the LEDs of the doors to open are set to fast-blinking amber. Then
 * the doors are opened and monitored, and every update repaints each door's brush and LED by its
 * open or closed state. Success is reported only after every door has been seen open at least
 * once, or a door failure was reported, and then all doors are closed with no tag scan pending.
 * User-reported errors are handled at the start of each update. A missing tool or a removal from a
 * bad compartment records a condition, cancels the monitor and finishes with that condition. A
 * tool returned to the employee restarts the open tracking and reopens the doors. State shared
 * with the base class includes mWaitingForTagScan, mDoorOpenFailureReported and the lock-guarded
 * set of doors reported open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    /// <summary>
    /// Encapsulates all logic for Issue operations for LockerHub (AC2.0, FX).
    /// </summary>
    internal class ToolIssueStateManagerLockerHub : AbstractToolIssueStateManager
    {
        /// <summary>
        /// Door brushes, read once in the constructor from application resources. The two
        /// not-scanned brushes mark doors while a tag scan is still outstanding.
        /// </summary>
        private readonly Brush mDoorOpenBrush;
        private readonly Brush mDoorClosedBrush;
        private readonly Brush mDoorOpenAndNotScannedBrush;
        private readonly Brush mDoorClosedAndNotScannedBrush;

        // Recorded in HardwareSpecificAccessProcess, used in HandleUserReportedDoorCondition
        private DoorMonitor mDoorMonitor;
        /// <summary>
        /// Guards the success check: without it, the first update reporting no open doors, before
        /// any door had actually opened, would finish the issue.
        /// </summary>
        private bool mOpenDoorsCompleted;
        // Set once a tool fault has been recorded, so the current update stops before the success path.
        private bool mDoorConditionRecorded;

        /// <summary>
        /// Sets up the issue state manager.
        /// </summary>
        public ToolIssueStateManagerLockerHub(IDeviceInfo info, Database.DisplayClasses.ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null) : base(info, toolDisplayCache, preSelectedTools)
        {
            // FindResource needs Application.Current and throws in WPF if the key is missing, so
            // construction depends on these resources being defined.
            Color alertColor = (Color)Application.Current.FindResource("StdAlertColor");
            Color warningColor = (Color)Application.Current.FindResource("StdWarningColor");
            mDoorOpenAndNotScannedBrush = FxLockerVM.GetBrush((alertColor, warningColor));
            mDoorClosedAndNotScannedBrush = FxLockerVM.GetBrush((alertColor, alertColor));

            mDoorOpenBrush = (Brush)Application.Current.FindResource("StdWarningBrush");
            mDoorClosedBrush = (Brush)Application.Current.FindResource("StdOkayBrush");
        }

        /// <summary>
        /// Issue-specific behavior for opening door(s) and handling removals and schenarios like tools not removed, tool removed from bad door, & tool removed from wrong door
        /// </summary>
        protected override void HardwareSpecificAccessProcess(string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors, Action<ConditionInfo> callback)
        {
            List<LegendItem> legendItems;

            // While a tag scan is outstanding, the legend adds the scan step and a third colour
            // for a closed door still awaiting a scan.
            if (mWaitingForTagScan)
            {
                legendItems = new List<LegendItem>
                {
                    new LegendItem(mDoorOpenAndNotScannedBrush, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.ScanTag}", false),
                    new LegendItem(mDoorOpenBrush, GUIStrings.CloseDoor, false),
                    new LegendItem(mDoorClosedAndNotScannedBrush, GUIStrings.ScanTag, false),
                };
            }
            else
            {
                legendItems = new List<LegendItem>
                {
                    new LegendItem(mDoorOpenBrush, $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}", false),
                    new LegendItem(mDoorClosedBrush, GUIStrings.Complete, false),
                };
            }

            // Open the door(s) and track removals.
            mOpenDoorsCompleted = false;
            // Both flags are reset on every call, so a repeated access starts with fresh
            // completion tracking.
            mDoorConditionRecorded = false;

            // Doors open only inside the LED completion callback, so the LEDs are set before any
            // door unlocks.
            DoorOperations.SetLeds(mInfo, mDoorAddressesToOpen, LedStatesDralaNix.AmberFastBlink, LedStatesDralaNix.AmberFastBlink, () =>
            {
                // The monitor is stored so that later error handling can cancel it or feed errors
                // into it. The handler returns false once the issue has finished or a fault was
                // recorded, and true otherwise.
                mDoorMonitor = DoorOperations.OpenDoorsAndMonitor(mInfo, mDoorAddressesToOpen, waitMessage, (update, doorHighlighter) =>
                {
                    // Reported conditions are handled before the door states, so a DoorWontOpen
                    // sets mDoorOpenFailureReported in time for the completion check in this same
                    // update.
                    HandleUserReportedDoorCondition(update.UserReportedError, doorHighlighter, callback);
                    // After a fault is recorded, door states are no longer processed; the outcome
                    // is delivered later from the fault message overlay.
                    if (mDoorConditionRecorded)
                    {
                        return false;
                    }
                    bool changed = false;

                    if (update.OpenDoors != null)
                    {
                        // The reset event serialises LED writes. Each door waits for its LED
                        // callback before the next one starts, and Reset re-arms the event for
                        // that next door.
                        using (var resetEvent = new ManualResetEvent(false))
                        {
                            foreach (int doorAddress in mDoorAddressesToOpen)
                            {
                                Brush doorBrush;
                                LedStatesDralaNix ledState;

                                if (update.OpenDoors.Contains(doorAddress))
                                {
                                    doorBrush = mWaitingForTagScan ? mDoorOpenAndNotScannedBrush : mDoorOpenBrush;
                                    ledState = LedStatesDralaNix.AmberFastBlink;
                                    lock (mDoorsReportedOpenLock)
                                    {
                                        // Record that this door was detected as open, for update checks
                                        if (!mDoorsReportedOpenAtLeastOnce.Contains(doorAddress))
                                        {
                                            mDoorsReportedOpenAtLeastOnce.Add(doorAddress);
                                        }
                                    }
                                }
                                else
                                {
                                    // The spoken scan reminder plays the first time a door is seen
                                    // closed while a scan is outstanding; the flag is not cleared
                                    // here, so it does not repeat.
                                    if (mWaitingForTagScan && !mTagScanWarningPlayed)
                                    {
                                        mTagScanWarningPlayed = true;
                                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ScanTag));
                                    }
                                    doorBrush = mWaitingForTagScan ? mDoorClosedAndNotScannedBrush : mDoorClosedBrush;
                                    ledState = LedStatesDralaNix.GreenSolid;
                                }

                                // Tracks whether any brush actually changed, so the grouped
                                // selectors refresh only when needed.
                                changed |= doorHighlighter.SetDoorBackgroundBrush(doorAddress, doorBrush);
                                DoorOperations.SetLeds(mInfo, doorAddress, ledState, ledState, () => resetEvent.Set());
                                resetEvent.WaitOne();
                                resetEvent.Reset();
                            }
                        }

                        // Example with doors A and B: an update with A open leaves the seen count
                        // at 1 of 2, and one with both open sets completion. A later update with
                        // no doors open then reports success.
                        if (update.OpenDoors.Count == 0 && mOpenDoorsCompleted && !mWaitingForTagScan)
                        {
                            RemoveIssuedToolsFromUnopenedDoors();
                            UnsubscribeFromProcessedScanEvent();
                            // All Doors are closed after having been opened, we're done.
                            callback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.LockerhubDoorsClosed));
                            return false;
                        }
                        else if(!mOpenDoorsCompleted)
                        {
                            // The set of doors seen open is shared with other handlers, so it is
                            // read under its lock. A reported open failure also counts as
                            // completion.
                            lock (mDoorsReportedOpenLock)
                            {
                                if (mDoorsReportedOpenAtLeastOnce.Count == mDoorAddressesToOpen.Count || mDoorOpenFailureReported)
                                {
                                    mOpenDoorsCompleted = true;
                                }
                            }
                        }

                    }

                    // Runs for every update, including ones where OpenDoors is null.
                    doorHighlighter.CheckForAutoSelectedGroupUpdate(update.OpenDoors);

                    if (changed)
                    {
                        doorHighlighter.ContentVM?.UpdateGroupedButtonSelectors();
                    }

                    return true;
                }, 
                selectableErrors, 
                legendItems);
            });
        }

        // Extracted as method to enable reuse with door monitor error reporting
        // Limited capability to report conditions when waiting for tag scan to ensure completion of issue
        private void HandleUserReportedDoorCondition(FxDoorOperationCancelReasons reportedCondition, ItemHighlighterVM displayVM, Action<ConditionInfo> finishCallback)
        {
            // A recursive call from ToolReturnedToEmployee re-enters this method with
            // DuplicateConditionCorrected.
            switch (reportedCondition)
            {
                // Reopens the doors. Any error reported during that reopen is written into the
                // monitor's reporter, so the next monitor update handles it.
                case FxDoorOperationCancelReasons.DuplicateConditionCorrected:
                    DoorOperations.OpenDoors(mInfo, mDoorAddressesToOpen, (u) =>
                    {
                        if (u.UserReportedError != FxDoorOperationCancelReasons.NoError)
                        {
                            // Forward into the monitor for proper handling
                            mDoorMonitor.UserErrorReporter.UserError = u.UserReportedError;
                        }
                    });
                    break;
                case FxDoorOperationCancelReasons.ToolMissing:
                    RecordDoorCondition(ConditionCodes.ToolMissing, finishCallback);
                    break;
                case FxDoorOperationCancelReasons.ToolRemovedFromBadCompartment:
                    RecordDoorCondition(ConditionCodes.ToolRemovedFromBadCompartment, finishCallback);
                    break;
                // Clearing the scan wait keeps a pending scan from blocking completion once a door
                // is reported as unable to open.
                case FxDoorOperationCancelReasons.DoorWontOpen:
                    // There is some uncertainty regarding the value of the flag in this scenario, so we are just taking user feedback.
                    mDoorOpenFailureReported = true;
                    mWaitingForTagScan = false;
                    break;
                // Clearing the completion flag and the seen-open set means every door must be seen
                // open again before success. The recursive call then reopens the doors.
                case FxDoorOperationCancelReasons.ToolReturnedToEmployee:
                    ReportUnscannableTag(true);
                    mOpenDoorsCompleted = false;
                    lock (mDoorsReportedOpenLock)
                    {
                        mDoorsReportedOpenAtLeastOnce.Clear();
                    }
                    displayVM.UpdateUserInstructions(GUIStrings.ReturnToolAndCloseDoor);
                    HandleUserReportedDoorCondition(FxDoorOperationCancelReasons.DuplicateConditionCorrected, displayVM, finishCallback);
                    break;
                case FxDoorOperationCancelReasons.UnableToScanTag:
                    ReportUnscannableTag(false);
                    break;
                case FxDoorOperationCancelReasons.NoError:
                default:
                    // No action required
                    break;
            }

            // Fault reports are refused while a tag scan is outstanding; the user gets a
            // ten-second message and the issue continues.
            void RecordDoorCondition(ConditionCodes condition, Action<ConditionInfo> callback)
            {
                if (!mWaitingForTagScan)
                {
                    mDoorCondition = condition;
                    mDoorConditionRecorded = true;
                    // Cancelling the monitor stops further door updates. The condition is passed
                    // on only after the user dismisses the hardware error message.
                    mDoorMonitor.Cancel();

                    new MessageOverlayVM(GUIStrings.LockerHubIssueHardwareError, mInfo, () =>
                    {
                        RemoveIssuedToolsFromUnopenedDoors();
                        callback?.Invoke(new ConditionInfo(condition, ConditionLocations.LockerhubDoorsExecept));
                    }, 0, false, false).Launch();
                }
                else
                {
                    new MessageOverlayVM(GUIStrings.FinishRequiredScanBeforeErrorReport, mInfo, null, 10, false, false).Launch();
                }
            }
        }

        // Limited capability to report conditions when waiting for tag scan to ensure completion of issue
        protected override List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress)
        {
            // The same three reportable errors are returned for every compartment; the address is
            // not used.
            return new List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.DuplicateConditionCorrected,
                FxDoorOperationCancelReasons.ToolMissing,
                FxDoorOperationCancelReasons.ToolRemovedFromBadCompartment,
            };
        }
    }
}
