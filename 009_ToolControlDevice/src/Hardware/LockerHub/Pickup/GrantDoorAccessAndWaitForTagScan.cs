/*
 * Runs one locker pickup: it opens the compartments that hold the selected bags, waits until every
 * selected bag is scanned or otherwise accounted for and the doors are closed, and then reports a
 * single result through a callback. Start lights the doors and then opens them under a door
 * monitor. Each monitor update passes through ErrorStateHandler and then UpdateDoorStatus. Tag
 * scans arrive separately on a background thread and also end in UpdateDoorStatus. The error
 * handlers open selection dialogs whose callbacks edit the shared selected, scanned, without-tag
 * and status-update lists. UpdateDoorStatus repaints doors and LEDs on every call and calls
 * Finish, which runs once, as soon as the completion test holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Common;
using Database.DisplayClasses;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public class GrantDoorAccessAndWaitForTagScan
    {
        /// <summary>
        /// Serializes UpdateDoorStatus, because door monitor callbacks and background scan events
        /// can both call it at the same time.
        /// </summary>
        private readonly object mLockObject = new object();
        /// <summary>
        /// Filled once in Start from the compartments of the selected bags. Bags removed later do
        /// not shrink it, so UpdateDoorStatus still visits and repaints those doors.
        /// </summary>
        private List<int> mDoorAddressesToOpen;
        /// <summary>
        /// Stays null until the LED callback in Start creates the monitor, which is why
        /// ItemHighlighterVM and AllTasksCompleted check for null.
        /// </summary>
        private DoorMonitor mDoorMonitor;
        private readonly IDeviceInfo mInfo;
        private readonly List<ToolDisplayBag> mSelectedBags;
        /// <summary>
        /// Holds bags that were scanned, manually confirmed or reported as having no tag;
        /// completion compares this list against mSelectedBags.
        /// </summary>
        private readonly List<ToolDisplayBag> mScannedBags = new();
        /// <summary>
        /// Bags the user reported as having unattached tags; they are returned to the caller
        /// through the completion callback.
        /// </summary>
        private readonly List<ToolDisplayBag> mBagsWithoutTags = [];
        private readonly Action<ConditionCodes, (List<WcfToolStatusUpdate> ToolStatusUpdates,
            List<ToolDisplayBag> BagsWithoutTags)> mCallbackWithCondition;

        /// <summary>
        /// Tool status changes picked for missing bags, returned to the caller through the
        /// completion callback.
        /// </summary>
        private readonly List<WcfToolStatusUpdate> mToolStatusUpdates = [];
        private readonly ToolDisplayCache mToolDisplayCache;
        /// <summary>
        /// Guards mIsFinished, so Finish reports only once and ErrorStateHandler does nothing after
        /// finishing.
        /// </summary>
        private readonly object mFinishLockObject = new();
        private bool mIsFinished;
        /// <summary>
        /// Latest list of open doors from the monitor. It starts empty, so until the first update
        /// every door is painted as closed.
        /// </summary>
        private List<int> mOpenedDoors = [];
        /// <summary>
        /// Door-side error; once set, AllTasksCompleted stops waiting for the doors to be closed
        /// and stable.
        /// </summary>
        private ConditionCodes mDoorError = ConditionCodes.Success;
        /// <summary>
        /// Only ever set for unconfirmed tagged items; Finish reports it only when there is no door
        /// error.
        /// </summary>
        private ConditionCodes mScannerError = ConditionCodes.Success;
        private readonly WcfDropOffDeviceLogInInfo mDropOffInfo;
        private readonly Brush mDoorClosedAndScannedBrush;
        private readonly Brush mDoorOpenAndScannedBrush;
        private readonly Brush mDoorClosedAndNotScannedBrush;
        private readonly Brush mDoorOpenAndNotScannedBrush;

        public GrantDoorAccessAndWaitForTagScan(IDeviceInfo info, ToolDisplayCache toolDisplayCache,
            WcfDropOffDeviceLogInInfo dropOffInfo, List<ToolDisplayBag> selectedBags,
            Action<ConditionCodes, (List<WcfToolStatusUpdate> ToolStatusUpdates, List<ToolDisplayBag> BagsWithoutTags)>
                callbackWithCondition)
        {
            mInfo = info;
            mSelectedBags = selectedBags;
            mCallbackWithCondition = callbackWithCondition;
            mToolDisplayCache = toolDisplayCache;
            mDropOffInfo = dropOffInfo;

            // FindResource throws when a key is missing, so all three colors must exist in the
            // application resources before this is constructed.
            Color alertColor = (Color)Application.Current.FindResource("StdAlertColor");
            Color warningColor = (Color)Application.Current.FindResource("StdWarningColor");
            Color okayColor = (Color)Application.Current.FindResource("StdOkayColor");
            mDoorClosedAndScannedBrush = FxLockerVM.GetBrush((okayColor, okayColor));
            mDoorOpenAndScannedBrush = FxLockerVM.GetBrush((warningColor, warningColor));
            // The closed-but-not-scanned brush is the only one that mixes two colors (alert and
            // warning); the others use one color twice.
            mDoorClosedAndNotScannedBrush = FxLockerVM.GetBrush((alertColor, warningColor));
            mDoorOpenAndNotScannedBrush = FxLockerVM.GetBrush((alertColor, alertColor));
        }


        /// <summary>
        /// Must be called once after construction; nothing happens on the hardware until it runs.
        /// </summary>
        public void Start()
        {
            // One entry per compartment, even when several selected bags share a compartment.
            mDoorAddressesToOpen = mSelectedBags.GetDistinctListOfCompartments();

            // Subscribes before the doors open, but OnUserScanReceived ignores scans until the
            // door monitor exists.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnUserScanReceived,
                Common.EventAggregator.Events.ThreadOption.BackgroundThread, true);

            // Both LEDs of each target door fast-blink red first. The doors open only inside the
            // completion callback, so the monitor is created after the LEDs are set.
            DoorOperations.SetLeds(mInfo, mDoorAddressesToOpen, LedStatesDralaNix.RedFastBlink,
                LedStatesDralaNix.RedFastBlink,
                () =>
                {
                    // Each update records any user error and the open-door list, then repaints.
                    // The callback always returns true, and the loop ends only when
                    // UpdateDoorStatus cancels the monitor.
                    mDoorMonitor = DoorOperations.OpenDoorsAndMonitor(
                            mInfo,
                            mDoorAddressesToOpen,
                            GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor + ". 🠊 " + GUIStrings.ScanTag + ".",
                            (update, doorHighlighter) =>
                            {
                                // The user reported error
                                ErrorStateHandler(update.UserReportedError);
                                // A null OpenDoors keeps the previous list instead of clearing it.
                                if (update.OpenDoors != null) mOpenedDoors = update.OpenDoors;
                                // Update the door status
                                UpdateDoorStatus(doorHighlighter);

                                // stay in loop, the door monitor will exit when the door closed protocol is satisfied
                                return true;
                            },
                            [
                                FxDoorOperationCancelReasons.ReopenDoors,
                                FxDoorOperationCancelReasons.ItemSelectedAccidentally,
                                FxDoorOperationCancelReasons.TagLeftInCompartment,
                                FxDoorOperationCancelReasons.TaggedItemNotConfirmed,
                                FxDoorOperationCancelReasons.BagNotInCompartment,
                                FxDoorOperationCancelReasons.TagNotAttached,
                                FxDoorOperationCancelReasons.DoorWontClose,
                                FxDoorOperationCancelReasons.DoorsClosedNotReading
                            ],
                            [
                                new LegendItem(mDoorOpenAndNotScannedBrush,
                                    GUIStrings.RemoveTool + ". 🠊 " + GUIStrings.CloseDoor),
                                new LegendItem(mDoorClosedAndNotScannedBrush, GUIStrings.ScanTag),
                                new LegendItem(mDoorOpenAndScannedBrush, GUIStrings.CloseDoor),
                                new LegendItem(mDoorClosedAndScannedBrush, GUIStrings.Complete)
                            ]);
                },
                LedStatesDralaNix.Off, LedStatesDralaNix.Off);
        }

        /// <summary>
        /// Null before the monitor exists; callers treat null as "not ready".
        /// </summary>
        private ItemHighlighterVM ItemHighlighterVM => mDoorMonitor?.DoorHighlighterVM;

        /// <summary>
        /// Picks the result by priority: cancellation, then door error, then scanner error, else
        /// Success. For example, a door-will-not-close error together with an unconfirmed-tags
        /// error reports DoorWillNotCloseError.
        /// </summary>
        private void Finish(bool isCancelled = false)
        {
            lock (mFinishLockObject)
            {
                // Makes repeated calls do nothing, so the callback fires at most once.
                if (mIsFinished) return;

                mIsFinished = true;

                // Unsubscribes first so no more scans reach this instance after the result is
                // reported.
                mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnUserScanReceived);

                var conditionCode = ConditionCodes.Success;
                if (isCancelled)
                    conditionCode = ConditionCodes.ProcessCancelled;
                else if (mDoorError != ConditionCodes.Success)
                    conditionCode = mDoorError;
                else if (mScannerError != ConditionCodes.Success)
                    conditionCode = mScannerError;

                // Passes the live lists held in fields, not copies.
                mCallbackWithCondition(conditionCode, (mToolStatusUpdates, mBagsWithoutTags));
            }
        }

        /// <summary>
        /// Runs on a background thread. A scan counts only if its value exactly matches the BagTag
        /// of a currently selected bag.
        /// </summary>
        private void OnUserScanReceived(UserScanData scanData)
        {
            // Scans that arrive before the monitor exists are dropped, not remembered.
            if (ItemHighlighterVM == null)
            {
                Log.Write("User scan with NULL item highlighter ... ignore");
                return;
            }

            if (scanData.ScanValue == null)
            {
                Log.Write("User scan with NULL scan value ... ignore");
                return;
            }

            // Bags deselected or removed earlier no longer match, so their scans play the misscan
            // alert.
            var bag = mSelectedBags.FirstOrDefault(bag => bag.BagTag == scanData.ScanValue);
            if (bag == null)
            {
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.MisscanAlert));
                Log.Write("Unrecognized scan ... ignore");
                return;
            }

            // A repeated scan of the same bag is not added twice, but it still triggers a repaint.
            if (!mScannedBags.Contains(bag))
                mScannedBags.Add(bag);
            UpdateDoorStatus(ItemHighlighterVM);
        }


        /// <summary>
        /// Also true when mSelectedBags is empty, for example after the user removed every bag.
        /// </summary>
        private bool AreAllBagsScanned => mSelectedBags.Except(mScannedBags).Count() == 0;

        private bool AllTasksCompleted
        {
            get
            {
                if (mDoorMonitor == null)
                    return false;

                // Needs every bag accounted for, plus either the doors closed and stable or a door
                // error. For example, with DoorWillNotCloseError set and all bags scanned, this is
                // true while a door still stands open.
                return (mDoorError != ConditionCodes.Success || mDoorMonitor.AllDoorsClosedAndStable) &&
                       AreAllBagsScanned;
            }
        }

        /// <summary>
        /// Called after every monitor update and every accepted scan. It either finishes the
        /// process or recomputes each door's brush and LED pair.
        /// </summary>
        private void UpdateDoorStatus(ItemHighlighterVM doorHighlighterVM)
        {
            if (doorHighlighterVM == null) return;

            lock (mLockObject)
            {
                // The monitor is cancelled before Finish so it stops sending updates; the null
                // check inside AllTasksCompleted ensures mDoorMonitor exists here.
                if (AllTasksCompleted)
                {
                    mDoorMonitor.Cancel();
                    Finish();
                    return;
                }

                // Groups bags by the compartment of their first tool in process. A door counts as
                // scanned only when all its selected bags are scanned. For example, if door 4
                // holds bags A and B and only A is scanned, the group size 1 does not match 2, so
                // door 4 is excluded.
                var selectedBagsToLookup = mSelectedBags.ToLookup(b => b.ToolsInProcess[0].Compartment);
                // Recomputed on every call, so a door whose bags were all removed no longer needs
                // scanning and is painted as complete.
                var selectedDoors = mSelectedBags.GetDistinctListOfCompartments();
                var scannedDoors = mScannedBags.GroupBy(b => b.ToolsInProcess[0].Compartment)
                    .Where(b => selectedBagsToLookup[b.Key].Count() == b.Count()).Select(b => b.Key!.Value)
                    .ToList();
                var doorsOfInterest = new List<int>();
                var doorBackgroundIsChanged = false;
                // Turns each asynchronous LED call into a blocking one: wait for its callback,
                // then reset for the next door. This runs while holding mLockObject.
                using (var resetEvent = new ManualResetEvent(false))
                {
                    mDoorAddressesToOpen.ForEach(door =>
                    {
                        var brush = mDoorOpenAndNotScannedBrush;
                        var leftLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                        var rightLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                        var bagsToBeScanned = !scannedDoors.Contains(door) && selectedDoors.Contains(door);
                        var doorExistsInInteractiveZone = true;
                        // A door missing from the open list is treated as closed. A null list
                        // makes this test false, so the door would be handled as open.
                        if (mOpenedDoors?.Contains(door) == false)
                        {
                            if (!bagsToBeScanned)
                            {
                                // Closed and fully scanned: solid amber and dropped from the doors
                                // of interest.
                                brush = mDoorClosedAndScannedBrush;
                                leftLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.AmberSolid;
                                rightLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.AmberSolid;
                                doorExistsInInteractiveZone = false;
                            }
                            else
                            {
                                // Closed but still holding unscanned bags: amber blink on the
                                // left, red blink on the right, prompting a scan.
                                brush = mDoorClosedAndNotScannedBrush;
                                leftLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.AmberFastBlink;
                                rightLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                            }
                        }
                        else if (!bagsToBeScanned)
                        {
                            // Open and fully scanned: only closing remains. Any other open door
                            // keeps the red fast blink on both sides.
                            brush = mDoorOpenAndScannedBrush;
                            leftLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                            rightLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.AmberFastBlink;
                        }

                        if (doorExistsInInteractiveZone)
                            doorsOfInterest.Add(door);

                        // Remembers whether any door's brush actually changed, so the grouped
                        // selectors are refreshed at most once per pass.
                        doorBackgroundIsChanged |= doorHighlighterVM.SetDoorBackgroundBrush(door, brush);

                        DoorOperations.SetLeds(mInfo, door,
                            leftLedState,
                            rightLedState,
                            () => resetEvent.Set());
                        resetEvent.WaitOne();
                        resetEvent.Reset();
                    });
                }

                // Passes every door except the closed and complete ones.
                doorHighlighterVM.CheckForAutoSelectedGroupUpdate(doorsOfInterest);

                if (doorBackgroundIsChanged)
                {
                    doorHighlighterVM.ContentVM?.UpdateGroupedButtonSelectors();
                }
            }
        }

        /// <summary>
        /// Runs under the finish lock, so it cannot race with Finish. Most branches only launch a
        /// dialog whose callback runs later, outside this lock.
        /// </summary>
        private void ErrorStateHandler(FxDoorOperationCancelReasons cancelReason)
        {
            lock (mFinishLockObject)
            {
                if (mIsFinished)
                    return;

                switch (cancelReason)
                {
                    case FxDoorOperationCancelReasons.DoorWontClose:
                        DoorWillNotCloseErrorHandler();
                        break;

                    case FxDoorOperationCancelReasons.DoorsClosedNotReading:
                        DoorCloseNotReadErrorHandler();
                        break;

                    case FxDoorOperationCancelReasons.ReopenDoors:
                        ReopenDoorsErrorHandler();
                        break;

                    case FxDoorOperationCancelReasons.TagLeftInCompartment:
                    case FxDoorOperationCancelReasons.TaggedItemNotConfirmed:
                        ManualTagConfirmationErrorHandler(cancelReason);
                        break;

                    case FxDoorOperationCancelReasons.ItemSelectedAccidentally:
                        ItemSelectedAccidentallyErrorHandler();
                        break;

                    case FxDoorOperationCancelReasons.BagNotInCompartment:
                        BagNotInCompartmentErrorHandler();
                        break;

                    case FxDoorOperationCancelReasons.TagNotAttached:
                        TagNotAttachedErrorHandler();
                        break;

                    // The monitor reports NoError on ordinary updates, so this branch is hit
                    // often.
                    case FxDoorOperationCancelReasons.NoError:
                        // Not error state reported
                        break;

                    default:
                        Log.Write(Log.Type.Error, $"Not implemented condition reported: {cancelReason}");
                        break;
                }
            }
        }

        /// <summary>
        /// Always records the door error, which frees the completion test from waiting on the
        /// doors. Any unscanned bags must still be scanned or accounted for.
        /// </summary>
        private void DoorWillNotCloseErrorHandler()
        {
            mDoorError = ConditionCodes.DoorWillNotCloseError;
            if (AreAllBagsScanned)
                Log.Write("Door will not close error reported after all bags scanned ... proceed with the process");
            else
            {
                Log.Write(
                    "Door will not close error reported before all bags scanned ... prompt user to finish scanning");
                mInfo.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.ConfirmToolBagFoundOnFloortoRestartProcess));
            }
        }

        /// <summary>
        /// If all bags are scanned, records the error at once. Otherwise the user picks unscanned
        /// bags to remove, and the error is set only after they confirm.
        /// </summary>
        private void DoorCloseNotReadErrorHandler()
        {
            if (AreAllBagsScanned)
            {
                Log.Write(
                    "Doors are all closed but hardware can't detect ... all bags have been scanned so proceed with the process");
                mDoorError = ConditionCodes.DoorAllClosedNotDetectedError;
            }
            else
            {
                new ToolSelectVM<ToolDisplayBag>(mInfo,
                    $"{GUIStrings.SelectInaccessableItems}",
                    GUIStrings.UnscannedItemsFromOpenedDoors,
                    GUIStrings.ItemsBehindClosedDoors,
                    GUIStrings.RemoveInaccessableItemsFromPickupList,
                    mSelectedBags.Except(mScannedBags).ToList(),
                    null,
                    bagsToRemove =>
                    {
                        // Cancelling leaves mDoorError unchanged, so completion still waits for
                        // the doors.
                        if (bagsToRemove == null)
                        {
                            Log.Write("User cancelled");
                            return;
                        }

                        // Removal uses reference equality on the bag objects shown in the dialog,
                        // which come from mSelectedBags.
                        bagsToRemove.ForEach(bag => mSelectedBags.Remove(bag));

                        if (!AreAllBagsScanned)
                            mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(SoundFiles.ConfirmToolBagFoundOnFloortoRestartProcess));

                        mDoorError = ConditionCodes.DoorAllClosedNotDetectedError;
                    },
                    null,
                    true).Launch();
            }
        }

        /// <summary>
        /// Reopens the same door set. Any user error from that operation is handed to the monitor's
        /// error reporter rather than handled here.
        /// </summary>
        private void ReopenDoorsErrorHandler()
        {
            DoorOperations.OpenDoors(mInfo, mDoorAddressesToOpen, update =>
            {
                if (update.UserReportedError != FxDoorOperationCancelReasons.NoError)
                    mDoorMonitor.UserErrorReporter.UserError = update.UserReportedError;
            });
        }

        /// <summary>
        /// Lets the user confirm unscanned bags by hand. Confirmed bags are logged and then treated
        /// as scanned.
        /// </summary>
        private void ManualTagConfirmationErrorHandler(FxDoorOperationCancelReasons reason)
        {
            new ToolSelectVM<ToolDisplayBag>(
                mInfo,
                GUIStrings.ManuallyConfirmTheItemTags,
                GUIStrings.Unconfirmed,
                GUIStrings.Confirm,
                GUIStrings.Confirm,
                mSelectedBags.Except(mScannedBags).ToList(),
                null,
                confirmedBags =>
                {
                    if (confirmedBags == null)
                    {
                        Log.Write("User cancelled");
                        return;
                    }

                    CreateAndSaveTrackingBagToolInProcessEventLogs(confirmedBags, (bag, tip) =>
                        ToolProcessLogBuilder.TrackingBagTagManuallyConfirmedByUser(
                            mInfo.EventInfo, tool: tip.Id, trackingID: tip.TrackingID!.Value, bagTag: bag.BagTag));

                    // Only TaggedItemNotConfirmed sets a scanner error; TagLeftInCompartment adds
                    // the bags without affecting the result code.
                    if (reason == FxDoorOperationCancelReasons.TaggedItemNotConfirmed)
                        mScannerError = ConditionCodes.UnconfirmedTaggedItemsError;

                    mScannedBags.AddRange(confirmedBags);
                    // Completion is not triggered here; the next UpdateDoorStatus call detects it.
                    // The sound only prompts the user while work remains.
                    if (!AllTasksCompleted)
                        mInfo.EventManager.GetEvent<SoundRequestEvent>()
                            .Publish(new SoundInfo(SoundFiles.ConfirmToolBagFoundOnFloortoRestartProcess));
                }).Launch();
        }

        /// <summary>
        /// Deselected bags are logged as cancelled pickups and removed from both lists, so they
        /// neither block completion nor count as scanned.
        /// </summary>
        private void ItemSelectedAccidentallyErrorHandler()
        {
            new ToolPickupDeselectVM(mInfo, mSelectedBags, (bagsToDeselect) =>
               {
                   if (bagsToDeselect == null)
                   {
                       Log.Write("User cancelled");
                       return;
                   }

                   CreateAndSaveTrackingBagToolInProcessEventLogs(bagsToDeselect, (bag, tip) =>
                       ToolProcessLogBuilder.TrackingBagPickupCancelled(
                           mInfo.EventInfo, tool: tip.Id, trackingID: tip.TrackingID!.Value, bagTag: bag.BagTag));

                   bagsToDeselect.ForEach(bag =>
                   {
                       mScannedBags.Remove(bag);
                       mSelectedBags.Remove(bag);
                   });
               }).Launch();
        }

        /// <summary>
        /// Removes bags the user reports as missing and logs each tool in them. When any tool has a
        /// ToolID, the user also picks statuses to apply first.
        /// </summary>
        private void BagNotInCompartmentErrorHandler()
        {
            // Assigned inside the dialog callback and captured by the nested status callback.
            List<ToolDisplayBag> missingBags = null!;
            new ToolSelectVM<ToolDisplayBag>(
                mInfo,
                GUIStrings.SelectMissingItems,
                GUIStrings.UnscannedButPresentItems,
                GUIStrings.MissingItems,
                GUIStrings.ReportAsMissing,
                mSelectedBags.Except(mScannedBags).ToList(),
                null,
                selectedBags =>
                {
                    missingBags = selectedBags;
                    if (missingBags == null)
                    {
                        Log.Write("User cancelled");
                        return;
                    }

                    // The status dialog is shown only when at least one tool has a ToolID;
                    // otherwise the else branch logs and removes the bags immediately.
                    if (missingBags.Any(bag => bag.ToolsInProcess.Any(tip => tip.ToolID.HasValue)))
                        new StandardOverlayVM(mInfo, GUIStrings.SelectStatusToApplyToMissingTools,
                            new BagStatusSelectVM(mInfo, mToolDisplayCache, mDropOffInfo.Permissions,
                                selectedTypes =>
                                {
                                    // One timestamp is shared by the event logs and every status
                                    // update, so they match exactly.
                                    var statusTime = DateTime.UtcNow;

                                    CreateAndSaveTrackingBagToolInProcessEventLogs(missingBags,
                                        (bag, tip) => ToolProcessLogBuilder.TrackingBagNotInCompartment(
                                            mInfo.EventInfo, statusTime, tip.Id, tip.TrackingID!.Value,
                                            bag.BagTag));

                                    missingBags.ForEach(bag => mSelectedBags.Remove(bag));

                                    // Builds one update per tool with a ToolID for each chosen
                                    // status. For example, 2 such tools and 2 statuses give 4
                                    // updates; a null or empty choice adds none.
                                    if (selectedTypes?.Count() > 0)
                                        mToolStatusUpdates.AddRange(missingBags.SelectMany(bag => bag.ToolsInProcess)
                                            .Where(tip => tip.ToolID.HasValue).SelectMany(tip =>
                                                selectedTypes.Select(st => new WcfToolStatusUpdate(
                                                    new WcfToolStatus(tip.ToolID!.Value,
                                                        st.Id, statusTime,
                                                        employeeId: mInfo.CurrentEmployee?.Id),
                                                    mInfo.CurrentEmployee?.Id))));

                                    if (!AllTasksCompleted)
                                        mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                            .Publish(new SoundInfo(SoundFiles.ConfirmToolBagFoundOnFloortoRestartProcess));
                                })).Launch();
                    else
                    {
                        var statusTime = DateTime.UtcNow;

                        CreateAndSaveTrackingBagToolInProcessEventLogs(missingBags,
                                    (bag, tip) => ToolProcessLogBuilder.TrackingBagNotInCompartment(
                                        mInfo.EventInfo, statusTime, tip.Id, tip.TrackingID!.Value,
                                        bag.BagTag));

                        missingBags.ForEach(bag => mSelectedBags.Remove(bag));

                        if (!AllTasksCompleted)
                            mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(SoundFiles.ConfirmToolBagFoundOnFloortoRestartProcess));
                    }
                }).Launch();
        }

        /// <summary>
        /// Bags reported as having unattached tags are stored for the caller and also count as
        /// scanned, so they stop blocking completion.
        /// </summary>
        private void TagNotAttachedErrorHandler()
        {
            new ToolSelectVM<ToolDisplayBag>(
                mInfo,
                GUIStrings.SelectItemsWithoutTags,
                GUIStrings.ItemsWithAttachedTags,
                GUIStrings.ItemsWithMissingTags,
                GUIStrings.ReportUnattachedTags,
                mSelectedBags.Except(mScannedBags).ToList(),
                null,
                bagsWithUnattachedTags =>
                {
                    if (bagsWithUnattachedTags == null)
                    {
                        Log.Write("User cancelled");
                        return;
                    }

                    CreateAndSaveTrackingBagToolInProcessEventLogs(bagsWithUnattachedTags, (bag, tip) =>
                        ToolProcessLogBuilder.TrackingBagTagUnattached(
                            mInfo.EventInfo, tool: tip.Id, trackingID: tip.TrackingID!.Value, bagTag: bag.BagTag));

                    mBagsWithoutTags.AddRange(bagsWithUnattachedTags);
                    mScannedBags.AddRange(bagsWithUnattachedTags);
                    // Unlike the other handlers, this plays its sound whether or not work remains.
                    mInfo.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.ToolBagTagMissing));
                }).Launch();
        }

        /// <summary>
        /// Builds one log per tool in process for every bag and saves them all in a single call; an
        /// empty bag list produces an empty save.
        /// </summary>
        private void CreateAndSaveTrackingBagToolInProcessEventLogs(List<ToolDisplayBag> bags,
            Func<ToolDisplayBag, WcfToolInProcess, WcfEventLog> createLog)
        {
            mInfo.SaveEventLogsToDatabase(
                bags.SelectMany(bag => bag.ToolsInProcess.Select(tip => createLog(bag, tip))).ToList());
        }
    }
}
