/*
 * Keeps an in-memory list of pocket detection entries for each drawer and turns camera detection
 * summaries for a drawer into tool issues, returns and wrong-tool statuses. Summaries are queued
 * under mDetectionLockObject and handled one at a time while mDetectionProcessActive is set. Each
 * one runs a cache refresh, two detection levels and automatic pocket resolution, then optional
 * dialogs for manual resolution, returning other users' tools and clearing flagged statuses,
 * chained through their callbacks. The chain ends in CompleteToolDetectionProcessing, which writes
 * the changes, publishes a completion event and calls ProcessNextDetectionQueueEntry to take the
 * next summary or clear the active flag. ConfirmToolsForDrawer runs the same chain on the current
 * cache without new detection. StartFinalizeSessionToolDetection sets a flag so that, once the
 * queue is empty, issued tools left unsettled in every drawer are returned and the caller's
 * callback runs.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Pockets;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.Device.Hardware.DrawerState;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Shared;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using static ToolControlDevice.Events;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Owns the drawer caches and event subscriptions; Dispose removes the two subscriptions made
    /// in the constructor.
    /// </summary>
    public class ToolDetectionMonitor : IDisposable
    {
        /// <summary>
        /// Payload of ToolDetectionDataProcessingCompleteEvent; CompleteToolDetectionProcessing
        /// builds it with the drawer constructor after every finished drawer pass.
        /// </summary>
        public class ToolBoxDrawerProcessingCompleteEventData
        {
            public bool IsToolbox { get; }
            public int Drawer { get; }
            public bool AllReturnsConfirmedForDrawer { get; }
            public bool IsPostDrawerClose { get; }
            public bool ToolIssuedOrReturned { get; }

            /// <summary>
            /// Drawer variant: IsToolbox is fixed to true and the other values come from the
            /// finished pass, where allConfirmed is the return value of
            /// FinalizeDrawerDetectionProcessing.
            /// </summary>
            public ToolBoxDrawerProcessingCompleteEventData(int drawerNumber, bool allConfirmed, bool isPostDrawerClose, bool toolIssuedOrReturned)
            {
                IsToolbox = true;
                Drawer = drawerNumber;
                AllReturnsConfirmedForDrawer = allConfirmed;
                IsPostDrawerClose = isPostDrawerClose;
                ToolIssuedOrReturned = toolIssuedOrReturned;
            }

            /// <summary>
            /// Non-toolbox variant: drawer 0, all returns counted as confirmed, treated as
            /// post-close and with nothing issued or returned.
            /// </summary>
            public ToolBoxDrawerProcessingCompleteEventData()
            {
                IsToolbox = false;
                Drawer = 0;
                AllReturnsConfirmedForDrawer = true;
                IsPostDrawerClose = true;
                ToolIssuedOrReturned = false;
            }
        }

        /// <summary>
        /// Both cache arrays have this length, and drawer numbers are 1-based, so drawer n lives at
        /// index n - 1; a drawer number outside 1..14 indexes past the arrays and throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int MaxDrawerCount = 14;

        private readonly IDeviceInfo mInfo;

        /// <summary>
        /// One stopwatch is shared by the timing logs in several methods; each use resets and
        /// restarts it, so the logged times only cover the step just measured.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();

        /// <summary>
        /// One list per drawer, built from the pocket signatures in the database; the lists are
        /// handed to the detection and dialog steps and their entries are changed in place.
        /// </summary>
        private List<ToolDetectData>[] mAllDrawerDataCache;
        /// <summary>
        /// Parallel to mAllDrawerDataCache; a false entry makes GetValidCacheForDrawerNumber
        /// rebuild that drawer's list before returning it.
        /// </summary>
        private bool[] mAllDrawerDataCacheIsValid;

        private readonly int mNumCamerasInSystem;
        private readonly IDrawerStateChangeEventProvider mDrawerChangeEventProvider;

        /// <summary>
        /// True while a detection chain is running; it is set under mDetectionLockObject and
        /// cleared only by ProcessNextDetectionQueueEntry when it finds the queue empty.
        /// </summary>
        private volatile bool mDetectionProcessActive;
        /// <summary>
        /// Set by StartFinalizeSessionToolDetection; the session-finalize step runs once the queue
        /// drains and clears this flag first.
        /// </summary>
        private volatile bool mFinalizingSummaryResults;
        /// <summary>
        /// Summaries that arrive while a chain is running wait here and are dequeued in arrival
        /// order by ProcessNextDetectionQueueEntry.
        /// </summary>
        private readonly Queue<ToolDetectionSummaryData> mDetectionSummaryQueue = new Queue<ToolDetectionSummaryData>();
        private readonly object mDetectionLockObject = new object();

        /// <summary>
        /// Set by StartFinalizeSessionToolDetection, invoked at the end of
        /// CompleteFinalizeSessionToolDetection and then set to null so it runs at most once per
        /// request.
        /// </summary>
        private Action mSessionFinalizedCallback;

        /// <summary>
        /// Builds the caches for all drawers before subscribing, so an invalidation event can only
        /// mark a drawer that already has a list; the load time is logged.
        /// </summary>
        public ToolDetectionMonitor(IDeviceInfo info, int numCameras, IDrawerStateChangeEventProvider drawerChangeEventProvider)
        {
            mInfo = info;
            mNumCamerasInSystem = numCameras;
            mDrawerChangeEventProvider = drawerChangeEventProvider;
            mStopWatch.Reset();
            mStopWatch.Start();
            InitializeCacheAllDrawers();
            mStopWatch.Stop();
            Log.Write($"caching all drawers took {mStopWatch.ElapsedMilliseconds} msecs");
            // Both events carry a drawer number and only mark that drawer stale; the rebuild
            // happens lazily on the next access.
            mInfo.EventManager.GetEvent<DrawerTrainingSignaturesUpdatedEvent>().Subscribe(InvalidateCacheForDrawerNumber, true);
            mInfo.EventManager.GetEvent<InvalidateCachedPocketsForDrawerDataEvent>().Subscribe(InvalidateCacheForDrawerNumber, true);
        }

        /// <summary>
        /// Detaches the two handlers added in the constructor; the caches themselves are left as
        /// they are.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<DrawerTrainingSignaturesUpdatedEvent>().Unsubscribe(InvalidateCacheForDrawerNumber);
            mInfo.EventManager.GetEvent<InvalidateCachedPocketsForDrawerDataEvent>().Unsubscribe(InvalidateCacheForDrawerNumber);
        }

        /// <summary>
        /// Uses the drawer-open filter with needsVerifyOnly false, so every unconfirmed entry in
        /// the drawer is included, and returns the pocket IDs of the selected entries.
        /// </summary>
        public List<int> GetListOfActiveUnconfirmedPocketIdsForDrawer(int drawer, bool includeAllUsersActiveStatus)
        {
            return GetToolsNeedingConfirmVerifyAtDrawerOpen(GetValidCacheForDrawerNumber(drawer), false, includeAllUsersActiveStatus)
                .Select(tdd => tdd.PocketData.Cache.PocketID)
                .ToList();
        }

        /// <summary>
        /// Selects entries that still need confirming or verifying. An entry is included when it is
        /// unconfirmed (only if needsVerifyOnly is false), has an unverified required return, is
        /// flagged for other-user reconfirm, or was previously declined for issue or return
        /// verification. Otherwise it is included only if it is a pre-verify return candidate for
        /// the current employee. Example: needsVerifyOnly true, a confirmed entry, no verify flags
        /// and no declines is included only when IsVerificationPreverifyReturnCandidate returns
        /// true.
        /// </summary>
        private IEnumerable<ToolDetectData> GetToolsNeedingConfirmVerifyAtDrawerOpen(List<ToolDetectData> drawerCache, bool needsVerifyOnly, bool includeAllUsersActiveStatus)
        {
            // With needsVerifyOnly true the Confirmed flag is never checked, so unconfirmed
            // entries go through the same verification tests as confirmed ones.
            return drawerCache.Where(t => {
                                           if (needsVerifyOnly || t.Confirmed)
                                           {
                                               if (!t.RequiresVerifyToReturn || t.ReturnVerified)
                                               {
                                                   if (!t.OtherUserToolReConfirm)
                                                   {
                                                       // The declined checks are limited to the current
                                                       // employee's records unless
                                                       // includeAllUsersActiveStatus is set, in which case
                                                       // null is passed to cover all users.
                                                       if (!t.ToolData.IsVerificationPreviouslyDeclinedIssueCandidate(includeAllUsersActiveStatus ? null : (int?)mInfo.CurrentEmployee.Id)
                                                           && !t.ToolData.IsVerificationPreviouslyDeclinedReturnCandidate(includeAllUsersActiveStatus ? null : (int?)mInfo.CurrentEmployee.Id))
                                                       {
                                                           return t.ToolData.IsVerificationPreverifyReturnCandidate(mInfo.CurrentEmployee.Id);
                                                       }
                                                   }
                                               }
                                           }
                                           // Any entry that fails one of the nested tests lands
                                           // here and is kept in the result.
                                           return true;
                                       });
        }

        /// <summary>
        /// Requests the end-of-session pass. If a chain is already running, only the flag is set
        /// and the pass happens when that chain drains the queue; otherwise this call starts
        /// processing, which finds the queue in whatever state it is in.
        /// </summary>
        public void StartFinalizeSessionToolDetection(Action finishedCallback)
        {
            // The callback is stored outside the lock, and a second request before the pass runs
            // replaces the first callback.
            mSessionFinalizedCallback = finishedCallback;
            var startProcess = false;
            lock (mDetectionLockObject)
            {
                Log.Write("Finalize session results requested");
                mFinalizingSummaryResults = true;
                if (!mDetectionProcessActive)
                {
                    mDetectionProcessActive = true;
                    startProcess = true;
                }
            }
            // Only the caller that flipped mDetectionProcessActive from false drives the queue, so
            // two processing loops never run at once.
            if(startProcess)
            {
                ProcessNextDetectionQueueEntry();
            }
        }
        /// <summary>
        /// This runs once, when the queue is empty after a finalize request. Every tool still
        /// issued but not settled gets a forced return so the session leaves nothing pending. A
        /// tool that was never confirmed also gets a NeedsConfirm status, so it can be resolved
        /// later.
        /// </summary>
        private void CompleteFinalizeSessionToolDetection()
        {
            Log.Write("Finalizing tool detection results for user session");
            var updates = new List<WcfToolChangeUpdate>();
            var timeNow = DateTime.UtcNow;
            // Walks every drawer slot, 1 to 14. GetValidCacheForDrawerNumber may rebuild a stale
            // drawer from the database here, and untrained drawers have empty lists.
            for (var drawerNumber = 1; drawerNumber <= mAllDrawerDataCache.Length; drawerNumber++)
            {
                foreach (var det in GetValidCacheForDrawerNumber(drawerNumber))
                {
                    // A confirmed entry that does not need return verification is already settled;
                    // anything else falls through to the forced return for tools the database
                    // still shows as issued.
                    if (det.Confirmed && !det.RequiresVerifyToReturn)
                    {
                        //good
                    }
                    else
                    {
                        Log.Write("Unconfirmed pocket found...");
                        // the tool is not confirmed.. if the user requested the voluntary return there would not have been one in
                        // the list of unconfirmed pockets that need to be resolved in this method.. the only thing to do is issue
                        // return the tool
                        if (det.ToolData.IsIssued)
                        {
                            if (!det.Confirmed)
                            {
                                // The reason is chosen by priority: the declined other-user prompt
                                // first, then an unanswered multiple-choice slot, and NotSelected
                                // when neither flag is set.
                                var reason = StatusLogReasons.NotSelected;
                                if (det.NotConfirmedReturnForOtherUser)
                                {
                                    reason = StatusLogReasons.NotConfirmedReturnForOtherUser;
                                }
                                else if (det.MultipleOptionsNotSelected)
                                {
                                    reason = StatusLogReasons.WrongSlotMultipleChoice;
                                }

                                // The NeedsConfirm status is tied to the employee who holds the
                                // issue, so it is recorded against them even though the current
                                // user closes the session.
                                det.ToolData.ActivateStatus(ToolStatuses.NeedsConfirm, mInfo.CurrentEmployee, det.ToolData.IssuedTool.Employee.Id, reason);
                                det.NotConfirmedReturnForOtherUser = false;
                                det.MultipleOptionsNotSelected = false;
                            }

                            // The return is made whether or not the entry was confirmed, passing
                            // along whether it was verified; its change is queued for one batch
                            // update.
                            det.ToolData.Return(det.ReturnVerified);
                            updates.Add(det.ToolData.WcfUpdate(timeNow, mInfo.CurrentEmployee));
                        }
                    }

                    // reset the flags, any confirmed tool is no longer requiring confirmation
                    det.Confirmed = true;
                    det.ManuallyConfirmed = false;
                    det.OtherUserToolReConfirm = false;
                    det.RequiresVerifyToReturn = false;
                    det.ReturnVerified = false;
                    det.RequiresVerifyToIssue = false;
                    det.IssueVerified = false;
                }
            }

            // All forced returns across all drawers are written in a single updater call, and
            // nothing is written when no drawer had an unsettled issued tool.
            if (updates.Count > 0)
            {
                new ToolChangeLocalUpdater(updates, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString); //tools updated
            }

            // This runs while mDetectionLockObject is held, because ProcessNextDetectionQueueEntry
            // calls this method from inside its lock block.
            mSessionFinalizedCallback?.Invoke();
            mSessionFinalizedCallback = null;
        }

        /// <summary>
        /// Entry point for camera results. The summary is always queued first, and then either this
        /// call starts the loop or the running chain picks it up later.
        /// </summary>
        public void ProcessToolDetectionSummary(ToolDetectionSummaryData reportedData)
        {
            var startProcess = false;
            lock (mDetectionLockObject)
            {
                mDetectionSummaryQueue.Enqueue(reportedData);
                // A new summary never interrupts a running chain, including one that is waiting on
                // a dialog; it waits in the queue until that chain finishes.
                if (!mDetectionProcessActive)
                {
                    mDetectionProcessActive = true;
                    startProcess = true;
                }
            }

            if (startProcess)
            {
                ProcessNextDetectionQueueEntry();
            }
            else
            {
                Log.Write("Detection process was already active");
            }
        }

        /// <summary>
        /// Takes one summary from the queue and starts its chain, or, when the queue is empty,
        /// clears the active flag and runs a pending session finalize. The end of each drawer chain
        /// calls this method again, so the queue is drained step by step.
        /// </summary>
        private void ProcessNextDetectionQueueEntry()
        {
            ToolDetectionSummaryData nextSummaryDataSet;
            lock (mDetectionLockObject)
            {
                // Clearing the flag and checking for finalize happen under the same lock as
                // enqueueing, so a summary added at this moment either is seen now or starts its
                // own loop.
                if (mDetectionSummaryQueue.Count == 0)
                {
                    Log.Write("Detection summary queue empty");
                    mDetectionProcessActive = false;
                    if (mFinalizingSummaryResults)
                    {
                        mFinalizingSummaryResults = false;
                        CompleteFinalizeSessionToolDetection();
                    }
                    return;
                }

                Log.Write($"{mDetectionSummaryQueue.Count} entries in detection queue.");
                // Only the dequeue is locked; the detection work runs outside the lock so new
                // summaries can be queued meanwhile.
                nextSummaryDataSet = mDetectionSummaryQueue.Dequeue();
            }
            // ProcessNextDetectionQueueEntry is handed to the exception handler as its second
            // delegate, the same pattern used at each dialog callback in the chain.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HardwareToolDetectionMonitorThread, mInfo, () => StartProcessToolDetectionSummary(nextSummaryDataSet),
                                                   ProcessNextDetectionQueueEntry);
        }

        /// <summary>
        /// Runs detection for one summary. It refreshes the drawer's tool state from the database,
        /// scores every pocket against the reported signatures (level 1), applies the level 2 pass
        /// over the whole drawer and then confirms the results as a post-close pass.
        /// </summary>
        private void StartProcessToolDetectionSummary(ToolDetectionSummaryData reportedData)
        {
            var drawerNumber = reportedData.Drawer;
            // May return a freshly rebuilt list if the drawer was invalidated; the entries of this
            // list are what the later dialogs modify.
            var drawerCache = GetValidCacheForDrawerNumber(drawerNumber);
            mStopWatch.Reset();
            mStopWatch.Start();
            // Reloads the tool data, Issued and Wrong flags of every entry from the database, and
            // returns false when the drawer has no drawer record or is not trained for both camera
            // and signatures.
            var cachedTrainingDataIsValid = ShallowRefreshCachedDataForDrawer(drawerNumber, drawerCache);
            mStopWatch.Stop();
            Log.Write($"refreshing cache took {mStopWatch.ElapsedMilliseconds} msecs");
            // An untrained drawer skips detection entirely; the overlay tells the user training is
            // needed, and the queue moves on so later summaries are not blocked.
            if (!cachedTrainingDataIsValid)
            {
                Log.Write("No valid training signature, skipping tool detection");
                new MessageOverlayVM($"{GUIStrings.Drawer} {drawerNumber}: {GUIStrings.TrainingRequired}", mInfo).Launch();
                ProcessNextDetectionQueueEntry();
                return;
            }

            mStopWatch.Reset();
            mStopWatch.Start();
            // The detector is sized from the number of reported signatures and the number of
            // cached pockets.
            var detection = new PocketStateDetection(reportedData.Signatures.Count, drawerCache.Count);
            var zoomIdEnabled = mInfo.DeviceParameters.ZoomIDEnabled;
            var defaultSignatureConstants = PocketSignatureConstants.Default();
            foreach (var pocketData in drawerCache)
            {
                PocketStateDetection.PocketDetectionData techResult;
                try
                {
                    PocketStateDetection.PocketScoreData scoreData;//don't need score data for local desktop mode
                    // Each pocket uses its own signature constants when it has them and the shared
                    // defaults otherwise.
                    techResult = detection.FindPocketDetectedState(pocketData.PocketData, reportedData, mNumCamerasInSystem, zoomIdEnabled, out scoreData,
                        pocketData.PocketSignatureConstants ?? defaultSignatureConstants, true);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    // A pocket whose detection throws is marked Wrong with no color tag, so one
                    // failure does not stop the rest of the drawer.
                    techResult = new PocketStateDetection.PocketDetectionData { State = PocketStateDetection.DetectedState.Wrong, ColorTag = null };
                }
                pocketData.DetectionResult = techResult;
            }
            mStopWatch.Stop();
            Log.Write(detection.LogInfo);
            Log.Write($"detection level 1 took {mStopWatch.ElapsedMilliseconds} msecs");

            mStopWatch.Reset();
            mStopWatch.Start();
            // Runs across the whole drawer list after every pocket has a level 1 result.
            ToolDetectorIntermediateProcessor.DetermineDetectionLevel2(drawerCache);
            mStopWatch.Stop();
            Log.Write($"detection level 2 took {mStopWatch.ElapsedMilliseconds} msecs");

            // isPostDrawerClose is true here, which selects the post-close verification list and
            // the post-close flag handling further down the chain.
            ConfirmToolDetectionResults(drawerNumber, drawerCache, true);
        }

        /// <summary>
        /// Re-runs confirmation on the drawer's current cache without new camera data, as a
        /// drawer-open pass. Unlike ProcessToolDetectionSummary it does not queue: a request made
        /// while a chain is active is logged and dropped.
        /// </summary>
        public void ConfirmToolsForDrawer(int drawerNumber, bool includeActiveStatuses = false, bool includeAllUsersActiveStatus = false)
        {
            Log.Write($"Requested re-confirm for drawer {drawerNumber}");
            var startProcess = false;
            lock (mDetectionLockObject)
            {
                if (!mDetectionProcessActive)
                {
                    mDetectionProcessActive = true;
                    startProcess = true;
                }
            }

            // Here the caller did not win the active flag, so another chain owns processing and
            // this request ends with nothing changed.
            if (!startProcess)
            {
                Log.Write("Detection process was already active when request was made.  Request denied");
                return;
            }

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HardwareToolDetectionMonitorConfirmTools, mInfo, () =>
            {
                var existingResults = GetValidCacheForDrawerNumber(drawerNumber);
                // The refresh brings Issued and Wrong back to the database state, while Confirmed
                // and the verify flags left by earlier passes are kept.
                if (ShallowRefreshCachedDataForDrawer(drawerNumber, existingResults))
                {
                    ConfirmToolDetectionResults(drawerNumber, existingResults, false, includeActiveStatuses, includeAllUsersActiveStatus);
                }
                else
                {
                    // When the drawer is untrained, this releases the active flag taken above, or
                    // processes any summary queued in the meantime.
                    ProcessNextDetectionQueueEntry();
                }
            }, ProcessNextDetectionQueueEntry);
        }

        /// <summary>
        /// Splits the drawer into what can be settled automatically and what needs the user. The
        /// manual-resolve dialog is shown when sets remain unresolved, tools still need
        /// verification, or either force flag is set; otherwise the chain goes straight to the
        /// return-others prompt.
        /// </summary>
        private void ConfirmToolDetectionResults(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool includeActiveStatuses = false, bool includeAllUsersActiveStatus = false)
        {
            mStopWatch.Reset();
            mStopWatch.Start();
            // Changes Issued and Confirmed on entries it can settle and returns the groups it
            // cannot.
            var setsNeedingManualConfirm = AutoResolveUnconfirmedPockets(drawerCache, mInfo.CurrentEmployee.Id);
            mStopWatch.Stop();
            Log.Write($"{nameof(AutoResolveUnconfirmedPockets)} took {mStopWatch.ElapsedMilliseconds} msecs");
            List<ToolDetectData> toolsNeedingVerify;
            // After a close, only pending issue or return verifications count. At drawer open, the
            // broader drawer-open filter is used in verify-only mode.
            if (isPostDrawerClose)
            {
                toolsNeedingVerify = drawerCache.Where(t => (t.RequiresVerifyToReturn && !t.ReturnVerified) || (t.RequiresVerifyToIssue && !t.IssueVerified)).ToList();
            }
            else
            {
                toolsNeedingVerify = GetToolsNeedingConfirmVerifyAtDrawerOpen(drawerCache, true, includeAllUsersActiveStatus).ToList();
            }

            // The two include flags open the dialog even when nothing is pending, so a caller of
            // ConfirmToolsForDrawer can force the user to review the drawer.
            if (setsNeedingManualConfirm.Count > 0 || toolsNeedingVerify.Count > 0 || includeActiveStatuses || includeAllUsersActiveStatus)
            {
                ManualResolveUnconfirmPockets(drawerNumber, setsNeedingManualConfirm, toolsNeedingVerify, drawerCache, isPostDrawerClose, false, includeActiveStatuses, includeAllUsersActiveStatus);
            }
            else
            {
                // cancelProcess is false because no dialog was shown that could have been
                // cancelled.
                HandleReturnOtherUsersToolsPrompt(drawerNumber, drawerCache, isPostDrawerClose, false);
            }
        }

        /// <summary>
        /// Offers to record returns of tools issued to other employees. It picks entries that are
        /// being returned, or that are flagged for reconfirm at drawer open, have not been manually
        /// confirmed, are issued in the database to someone other than the current employee, and
        /// have no color tag. When the prompt is shown, the chain continues only from its callback.
        /// </summary>
        private void HandleReturnOtherUsersToolsPrompt(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess)
        {
            var promptShown = false;
            // Skipped on cancel or when the device configuration turns the prompt off; either way
            // the chain moves on to the status-clear step below.
            if (!cancelProcess && mInfo.DeviceConfig.ReturnOthersToolPrompt)
            {
                // Worked case: after a close, entry Issued false and Confirmed true, database
                // issue held by employee 7 while employee 3 is logged in, no color tag and not
                // manually confirmed, so it is prompted. At drawer open, an entry still flagged
                // OtherUserToolReConfirm also qualifies.
                var needsConfirmReturnForOtherUsers = drawerCache.Where(p => ((!p.Issued && p.Confirmed)
                                                                             || (p.OtherUserToolReConfirm && !isPostDrawerClose)) // return others tool prompt, then `else if` clear prompt
                                                                        && !p.ManuallyConfirmed
                                                                        && p.ToolData.IsIssued
                                                                        && !p.ToolData.IsIssuedForEmployee(mInfo.CurrentEmployee.Id)
                                                                        && !p.ToolData.ToolInfo.ColorTag.HasValue
                                                               ).ToList();
                if (needsConfirmReturnForOtherUsers.Count > 0)
                {
                    promptShown = true;
                    Log.Write("Asking user if they are returning tools for other user(s)");
                    // A hard cancel from the prompter is passed on as cancelProcess, which
                    // suppresses the later status-clear prompt.
                    new ReturnOtherUsersToolPrompter(mInfo, drawerNumber, mDrawerChangeEventProvider, needsConfirmReturnForOtherUsers, (accepted, hardCanceled) => {
                        OnReturnOtherUsersToolPromptResult(accepted, drawerNumber, needsConfirmReturnForOtherUsers, drawerCache, isPostDrawerClose, hardCanceled);
                    });
                }
            }
            if (!promptShown) //MUST be after the return prompt
            {
                HandleClearSpecialStatusesAtReturnPrompt(drawerNumber, drawerCache, isPostDrawerClose, cancelProcess);
            }
        }

        /// <summary>
        /// Applies the user's answer to every prompted tool, logs an event for each accepted
        /// return, saves the logs in one call and continues to the status-clear step.
        /// </summary>
        private void OnReturnOtherUsersToolPromptResult(bool accept, int drawerNumber, List<ToolDetectData> promptTools, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HardwareToolDetectionMonitorReturnOthersPrompt, mInfo, () =>
            {
                var eventLogs = new List<WcfEventLog>();
                var timeNow = DateTime.UtcNow;
                foreach (var tool in promptTools)
                {
                    // Captured before any flag changes so the event log records where the tool was
                    // issued to.
                    var beforeLocationId = tool.ToolData.IssuedTool?.IssuedTool?.LocationId;
                    if (accept)
                    {
                        tool.Confirmed = true;
                        tool.OtherUserToolReConfirm = false;
                        tool.NotConfirmedReturnForOtherUser = false;
                        // After a close, selected tools already have Issued false, so only at
                        // drawer open does accepting need to mark the tool as returned here.
                        if(!isPostDrawerClose) //When the drawer hasn't closed.. allow it to be managed at the toolbox
                        {
                            tool.Issued = false;
                        }

                        // One event per accepted tool, recording the employee, tool, home
                        // location, drawer and the issue details from the database record.
                        eventLogs.Add(ToolConfirmationLogBuilder.ReturnOthersToolConfirmed(mInfo.EventInfo, timeNow,
                                                                                    tool.ToolData.IssuedTool.IssuedTool.EmployeeId, tool.ToolData.Id,
                                                                                    tool.ToolData.ToolInfo.HomeLocationID, tool.ToolData.Drawer, beforeLocationId,
                                                                                    tool.ToolData.IssuedTool.IssuedTool.GenericId,
                                                                                    tool.ToolData.IssuedTool.IssuedTool.WorkOrder, null));
                    }
                    else
                    {
                        // Declining leaves the tool unconfirmed and flagged. Finalize later
                        // records it as NeedsConfirm with the NotConfirmedReturnForOtherUser reason.
                        tool.Confirmed = false;
                        tool.OtherUserToolReConfirm = true;
                        tool.NotConfirmedReturnForOtherUser = true;
                    }
                }
                // Declining produces no logs, so the database call is skipped when every tool was
                // declined.
                if (eventLogs.Count > 0)
                {
                    mInfo.SaveEventLogsToDatabase(eventLogs);
                }
                // Runs after the answer is applied, so the status-clear selection sees the updated
                // Confirmed and OtherUserToolReConfirm flags.
                HandleClearSpecialStatusesAtReturnPrompt(drawerNumber, drawerCache, isPostDrawerClose, cancelProcess);
            }, ProcessNextDetectionQueueEntry);
        }

        /// <summary>
        /// Offers to clear statuses marked for clearing at return on tools that are being returned.
        /// The prompt appears only when the current employee may clear at least one listed status.
        /// Otherwise, or on cancel, the pass goes straight to completion.
        /// </summary>
        private void HandleClearSpecialStatusesAtReturnPrompt(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess)
        {
            var alertPromptShown = false;
            if (!cancelProcess)
            {
                // Selects tools issued in the database that this pass is returning, or that are
                // awaiting other-user reconfirm at drawer open, and that have an active status
                // whose type is marked ReturnClearPrompt.
                var promptTools = drawerCache
                    .Where(p => (p.ToolData.IsIssued && ((!p.Issued && p.Confirmed) || (p.OtherUserToolReConfirm && !isPostDrawerClose))) //tool is returning (will be clear upon return) OR
                                                                                                                                          // tool had been flagged for the other user return prompt, tool is accepting return...
                                && p.ToolData.ToolStatusesCollection.Any(ts => ts.StatusType.ReturnClearPrompt && ts.IsActive))     // tool has a flagged status
                    .Select(p => p.ToolData)
                    .ToList();

                // Entries are built against the current employee's permissions at this device.
                var promptList = ClearStatusAtReturnPromptVM.BuildStatusClearPromptListFromReturnedTools(promptTools, mInfo.CurrentEmployeePermissionsAtDevice);
                // A list made only of statuses the user cannot clear is not shown, so no dialog
                // appears that would have nothing to act on.
                if (promptList.Any(p => p.HasPermissionToClear))
                {
                    alertPromptShown = true;
                    Log.Write("Prompting user to clear flagged statuses at tool return");
                    new ClearStatusAtReturnPromptVM(mInfo, promptList, x => {
                                                                                OnClearStatusAtReturnPromptResult(x, drawerNumber, drawerCache, isPostDrawerClose, promptList);
                                                                            } ).Launch();
                }
            }

            // Completion is reached here either directly or, when the prompt is shown, through
            // OnClearStatusAtReturnPromptResult.
            if (!alertPromptShown)
            {
                CompleteToolDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose, cancelProcess);
            }
        }

        /// <summary>
        /// Finishes the drawer pass, treating a cancelled dialog as a cancelled process, then
        /// disposes the prompt entries.
        /// </summary>
        private void OnClearStatusAtReturnPromptResult(OverlayFinishTypes finishType, int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, List<ClearStatusPromptDisplay> promptList)
        {
            // Completion, including its database writes and the call to the next queue entry, runs
            // before the prompt entries are disposed below.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HardwareToolDetectionMonitorClearStatusPrompt, mInfo, () => CompleteToolDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose, finishType.IsCancelled()), ProcessNextDetectionQueueEntry);

            foreach (var dis in promptList)
            {
                dis.Dispose();
            }
        }

        /// <summary>
        /// Only marks the drawer stale; the list is rebuilt on its next access. The event payload
        /// is the 1-based drawer number.
        /// </summary>
        private void InvalidateCacheForDrawerNumber(int drawerNumber)
        {
            mAllDrawerDataCacheIsValid[drawerNumber - 1] = false;
        }

        /// <summary>
        /// Loads every drawer on one connection, reading the drawer training states and the
        /// pocket-to-constants map once and sharing them across all 14 drawers.
        /// </summary>
        private void InitializeCacheAllDrawers()
        {
            mAllDrawerDataCache = new List<ToolDetectData>[MaxDrawerCount];
            mAllDrawerDataCacheIsValid = new bool[MaxDrawerCount];

            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                // Training states for all drawers are logged once at startup.
                var trainingStates = new DrawerDataDb(dbConnection).GetListOfAll();
                Log.Write(string.Join("\n", trainingStates.Select(ts => ts.LogInfo())));
                var sigDb = new PocketSignaturesDb(dbConnection, mInfo.DeviceLocation.Id);
                var palletGetter = new WcfPalletGetter(dbConnection);
                // Called without a drawer, so the map covers every pocket, not only this device
                // location's.
                var pocketMasterToolSignatureConstants = GetPocketMasterToolSignatureConstantsDictionary(dbConnection);
                for (var drawerNumber = 1; drawerNumber <= MaxDrawerCount; drawerNumber++)
                {
                    // Untrained drawers get an empty list here but are still marked valid, so they
                    // stay empty until an invalidation event arrives.
                    mAllDrawerDataCache[drawerNumber - 1] = GetCacheRefreshForDrawer(dbConnection, drawerNumber, sigDb, palletGetter, trainingStates, pocketMasterToolSignatureConstants, false);
                    mAllDrawerDataCacheIsValid[drawerNumber - 1] = true;
                }
            }
        }

        /// <summary>
        /// Builds one drawer's list on its own connection, with the constants map limited to that
        /// drawer and this device location. getUntrainedCache builds the list even when training is
        /// not valid.
        /// </summary>
        public List<ToolDetectData> GetCacheRefreshForDrawer(int drawerNumber, bool getUntrainedCache = false)
        {
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                return GetCacheRefreshForDrawer(dbConnection, drawerNumber, new PocketSignaturesDb(dbConnection, mInfo.DeviceLocation.Id), new WcfPalletGetter(dbConnection),
                                                new DrawerDataDb(dbConnection).GetListOfAll(), GetPocketMasterToolSignatureConstantsDictionary(dbConnection, drawerNumber), getUntrainedCache);
            }
        }

        /// <summary>
        /// Maps each pocket ID to the signature constants string of its master tool, or null when
        /// no master tool row matches. Without a drawer all pockets are read; with one only that
        /// drawer's pockets at this device location. ToDictionary throws if two pockets share an
        /// ID.
        /// </summary>
        private Dictionary<int, string> GetPocketMasterToolSignatureConstantsDictionary(DbConnection dbConnection, int? drawer = null)
        {
            var masterToolsData = new WcfMasterToolDataGetter(dbConnection).FilterByDrawer(drawer);
            // When several master tool rows match, FirstOrDefault takes the first one.
            return (drawer == null ? new WcfPocketGetter(dbConnection).GetAll() : new WcfPocketGetter(dbConnection).FilterByDrawerAndDeviceLocation(drawer.Value, mInfo.DeviceLocation.Id)).ToDictionary(p => p.ID, p => masterToolsData.FirstOrDefault(mtd => mtd.MasterToolId == p.MasterToolID)?.SignatureConstants);
        }

        /// <summary>
        /// Creates one entry per stored pocket signature, attaches pallet links and then loads the
        /// live tool data. It returns an empty list when the drawer has no training record or lacks
        /// valid camera or signature training, unless getEvenIfNotTrained is set.
        /// </summary>
        private List<ToolDetectData> GetCacheRefreshForDrawer(DbConnection dbConnection, int drawerNumber, PocketSignaturesDb sigDb, WcfPalletGetter palletGetter, List<WcfDrawerData> trainingStates, Dictionary<int, string> pocketMasterToolSignatureConstants, bool getEvenIfNotTrained)
        {
            var cacheIsValid = false;
            // No training record for the drawer leaves cacheIsValid false.
            var trainingState = trainingStates.FirstOrDefault(ts => ts.DrawerNumber == drawerNumber);
            if (trainingState != null)
            {
                cacheIsValid = trainingState.ValidCameraTraining && trainingState.ValidSignatureTraining;
            }

            if (cacheIsValid || getEvenIfNotTrained)
            {
                var sigs = sigDb.GetListForDrawer(drawerNumber);
                var allPallets = palletGetter.FilterByDrawerNumber(drawerNumber);
                var list = new List<ToolDetectData>(sigs.Count);
                foreach (var pocketSig in sigs)
                {
                    // The pocket's own constants win. Otherwise the master tool's constants are
                    // looked up by pocket ID, and a pocket missing from the map throws
                    // KeyNotFoundException.
                    var cacheEntry = new ToolDetectData
                                     {
                                         PocketData = SignatureSerializer.DeserializeFromString(pocketSig.Signature, pocketSig.PocketID),
                                         PocketSignatureConstants = SignatureConstantsSerializer.DeserializeFromString(pocketSig.Constants ?? pocketMasterToolSignatureConstants[pocketSig.PocketID])
                                     };
                    // Example: a pallet row with PalletPocketID 40 and ToolPocketID 41 gives
                    // pocket 40 PalletParentId 40 and IsPallet true, and pocket 41 PalletParentId
                    // 40 with IsPallet false.
                    var pallet = allPallets.FirstOrDefault(pi => pocketSig.PocketID == pi.PalletPocketID || pocketSig.PocketID == pi.ToolPocketID);
                    if (pallet != null)
                    {
                        cacheEntry.PalletParentId = pallet.PalletPocketID;
                        if (pocketSig.PocketID == pallet.PalletPocketID)
                        {
                            cacheEntry.IsPallet = true;
                        }
                    }

                    list.Add(cacheEntry);
                }

                // Fills ToolData, Issued and Wrong for the new entries. Its boolean result is not
                // used here because training was checked just above.
                ShallowRefreshCachedDataForDrawer(drawerNumber, list, getEvenIfNotTrained);

                return list;
            }

            return new List<ToolDetectData>();
        }

        /// <summary>
        /// Returns the drawer's list, rebuilding it first when it is marked stale. A rebuild
        /// replaces the list object, so a list taken earlier by a running chain keeps the old
        /// entries.
        /// </summary>
        private List<ToolDetectData> GetValidCacheForDrawerNumber(int drawerNumber)
        {
            if (!mAllDrawerDataCacheIsValid[drawerNumber - 1])
            {
                Log.Write($"Stale drawer cache for drawer {drawerNumber}.  Performing full refresh");
                // The rebuild uses the untrained default, so a drawer that is still untrained
                // comes back as an empty list.
                mAllDrawerDataCache[drawerNumber - 1] = GetCacheRefreshForDrawer(drawerNumber);
                mAllDrawerDataCacheIsValid[drawerNumber - 1] = true;
            }

            return mAllDrawerDataCache[drawerNumber - 1];
        }

        /// <summary>
        /// Brings the entries in a drawer's list up to date with the database without re-reading
        /// signatures. It returns false when the drawer has no record or, unless overridden, is not
        /// trained for both camera and signatures.
        /// </summary>
        private bool ShallowRefreshCachedDataForDrawer(int drawerNumber, List<ToolDetectData> drawerCache, bool getEvenIfNotTrained = false)
        {
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var trainingState = new DrawerDataDb(dbConnection).GetByDrawerNumber(drawerNumber);
                // A missing drawer record fails even when getEvenIfNotTrained is set.
                if (trainingState == null)
                {
                    Log.Write($"No drawer data recorded for drawer {drawerNumber}");
                    return false;
                }

                if (!getEvenIfNotTrained && (!trainingState.ValidCameraTraining || !trainingState.ValidSignatureTraining))
                {
                    Log.Write(trainingState.LogInfo());
                    return false;
                }

                var sigDb = new PocketSignaturesDb(dbConnection, mInfo.DeviceLocation.Id);
                // The device's detection tolerance is read fresh on each refresh and applied to
                // every pocket's signature cache.
                var toolIdTolerance = new WcfDeviceGetter(dbConnection).GetByPrimaryKey(mInfo.Device.SerialNumber).DetectionTolerance;
                var detectTools = new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache).FilterByDrawerNumber(drawerNumber);
                foreach (var sig in drawerCache)
                {
                    try
                    {
                        sigDb.RefreshCache(sig.PocketData.Cache, toolIdTolerance);
                        // Each entry must match exactly one tool display by pocket ID. First
                        // throws when there is none, and that error is rethrown below as a
                        // ToolControlException naming the pocket.
                        sig.ToolData = detectTools.First(t => t.PocketInfo.ID == sig.PocketData.Cache.PocketID);
                        ToolCallbacks.AddCallbacks(mInfo, sig.ToolData, null);
                        // Issued and Wrong are reset to the database state on every refresh, so
                        // detection and the dialogs start from recorded state. Confirmed and the
                        // verify flags are not touched.
                        sig.Issued = sig.ToolData.IsIssued;
                        sig.Wrong = sig.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool) != null;
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        // The null-conditional operators keep the message from throwing if the
                        // entry's pocket data is missing.
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedCondition, ConditionLocations.ConfirmFixGenericNoStringsAllowed, $"no tool for pocket id: {sig?.PocketData?.Cache?.PocketID}"));
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Ends one drawer pass: writes issues, returns and wrong-tool statuses, publishes the
        /// completion event and moves to the next queue entry. A cancel is only logged, and
        /// finalization still runs.
        /// </summary>
        private void CompleteToolDetectionProcessing(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess)
        {
            if (cancelProcess)
            {
                Log.Write(Log.Type.Warning, "Detection process dialog was cancelled by event");
            }

            mStopWatch.Reset();
            mStopWatch.Start();
            // allConfirmed is false when a tool detected back in its pocket could not be returned
            // because it was unconfirmed or unverified.
            var allConfirmed = FinalizeDrawerDetectionProcessing(drawerNumber, drawerCache, isPostDrawerClose, out var toolIssuedOrReturned);
            mStopWatch.Stop();
            Log.Write($"finalizing detection results {mStopWatch.ElapsedMilliseconds} msecs");
            mInfo.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Publish(new ToolBoxDrawerProcessingCompleteEventData(drawerNumber, allConfirmed, isPostDrawerClose, toolIssuedOrReturned));
            // Hands control back to the queue, which either starts the next summary or releases
            // the active flag.
            ProcessNextDetectionQueueEntry();
        }

        /// <summary>
        /// A group of pockets for one master tool that automatic resolution could not settle, with
        /// the tools that could account for them; it is passed to the manual-resolve dialog.
        /// </summary>
        public class ToolConfirmSet
        {
            public List<ToolDetectData> ReturnCandidates;
            public List<ToolDetectData> PocketsNeedingConfirm;
            public bool HasUnique;
            public bool HasOtherUsers;

            /// <summary>
            /// Counts the return candidates whose issue belongs to any employee in the list; an
            /// empty list gives 0.
            /// </summary>
            public int PotentialReturnCountForEmployeeList(List<int> employeeIdList)
            {
                return ReturnCandidates.Where(rc => employeeIdList.Any(sei => rc.ToolData.IsIssuedForEmployee(sei))).Count();
            }
        }

        /// <summary>
        /// For each master tool, tries to settle pockets that detection found filled but
        /// unconfirmed, by marking them returned or swapping tools between pockets. Groups whose
        /// owner cannot be decided are returned as ToolConfirmSets for the user.
        /// </summary>
        private List<ToolConfirmSet> AutoResolveUnconfirmedPockets(List<ToolDetectData> drawerDetectionResults, int employeeId)
        {
            var setsNeedingManualConfirm = new List<ToolConfirmSet>();
            // Grouping by master tool means only interchangeable tools are matched against each
            // other.
            foreach (var grp in drawerDetectionResults.GroupBy(ddr => ddr.ToolData.MasterTool.Id))
            {
                var onlyThisMasterToolData = grp.ToList();
                // Pockets reported as filled (not Issued) but not yet confirmed.
                var pocketsNeedingConfirm = onlyThisMasterToolData.Where(p => !p.Confirmed && !p.Issued).ToList();
                if (pocketsNeedingConfirm.Count > 0)
                {
                    // Tools that could be the item now in such a pocket: anything out or
                    // unconfirmed, excluding color-tagged tools.
                    var potentialReturnsCausedBySystemSaw =
                        onlyThisMasterToolData.Where(p => (p.Issued || !p.Confirmed) && !p.ToolData.ToolInfo.ColorTag.HasValue).ToList();
                    while (pocketsNeedingConfirm.Count > 0)
                    {
                        var pndt = pocketsNeedingConfirm[0];
                        // With a single candidate there is no ambiguity, and each pending pocket
                        // in the loop is confirmed as returned in place.
                        if (potentialReturnsCausedBySystemSaw.Count == 1)
                        {
                            pndt.Issued = false;
                            pndt.Confirmed = true;
                            pocketsNeedingConfirm.Remove(pndt);
                        }
                        else
                        {
                            //we didn't get the bar code for the saw snap to determine id, so we can't tell if it is checked out to us.
                            //since it has a barcode, we can make a list of which pockets need resolution for each employee
                            var issuedToCurrentUserTools = potentialReturnsCausedBySystemSaw.Where(rc => rc.ToolData.IsIssuedForEmployee(employeeId) || !rc.ToolData.IsIssued).ToList(); // includes checked in for auto resolve
                            // Example: two pending pockets and three candidates issued to the
                            // current employee or not issued; the current user can account for
                            // both, so they are settled without asking.
                            if (pocketsNeedingConfirm.Count <= issuedToCurrentUserTools.Count)
                            {
                                // A unique tool cannot be swapped for another pocket's, so any
                                // unique candidate sends the group to manual resolution instead.
                                if (!issuedToCurrentUserTools.Any(uic => uic.ToolData.IsUnique()))
                                {
                                    // Pockets whose own tool is free or issued to this employee
                                    // are confirmed in place first, and removed from every list so
                                    // they are not reused for a swap.
                                    foreach (var dpc in pocketsNeedingConfirm.Where(p => !p.ToolData.IsIssued || p.ToolData.IsIssuedForEmployee(employeeId)).ToList())
                                    {
                                        dpc.Issued = false;
                                        dpc.Confirmed = true;
                                        potentialReturnsCausedBySystemSaw.Remove(dpc);
                                        issuedToCurrentUserTools.Remove(dpc);
                                        pocketsNeedingConfirm.Remove(dpc);
                                    }

                                    // Each remaining pocket is swapped with the first unused
                                    // current-user candidate and confirmed; that candidate is then
                                    // removed so it is not matched twice.
                                    foreach (var dpc in pocketsNeedingConfirm)
                                    {
                                        // The count check above guards this step: there were at
                                        // least as many current-user candidates as pending pockets
                                        // when this branch was entered.
                                        var other = issuedToCurrentUserTools.First();
                                        dpc.SwapPockets(other);
                                        dpc.Issued = false;
                                        dpc.Confirmed = true;
                                        issuedToCurrentUserTools.Remove(other);
                                    }
                                    pocketsNeedingConfirm.Clear(); // basically, we moved all the tools to their rightful pockets
                                }
                                else
                                {
                                    // this tool/tools are unique and we don't know what user has them... need manual confirm
                                    setsNeedingManualConfirm.Add(new ToolConfirmSet { HasUnique = true, ReturnCandidates = issuedToCurrentUserTools, PocketsNeedingConfirm = pocketsNeedingConfirm.ToList(), HasOtherUsers = false});
                                    pocketsNeedingConfirm.Clear(); // move these pockets to the manual resolve list... we have done everything we can here
                                }
                            }
                            else // !(pocketsNeedingConfirm.Count <= issuedToCurrentUserTools.Count)
                            {
                                // there are more tools in the system than there are checked out to the login, we need more info about who is returning tools
                                if (!potentialReturnsCausedBySystemSaw.Any(uic => uic.ToolData.IsUnique()))
                                {
                                    // Example: three pending pockets and three candidates in
                                    // total; every candidate is accounted for by a pocket, so all
                                    // are confirmed in place.
                                    if (pocketsNeedingConfirm.Count == potentialReturnsCausedBySystemSaw.Count)
                                    {
                                        // all tools will come to rest in the pocket where the associated barcode was found
                                        foreach (var rescue in pocketsNeedingConfirm.ToList())
                                        {
                                            rescue.Issued = false;
                                            rescue.Confirmed = true;
                                            pocketsNeedingConfirm.Remove(rescue);
                                        }
                                        pocketsNeedingConfirm.Clear(); // basically, we moved all the tools to their rightful pockets
                                    }
                                    else
                                    {
                                        //the gui will display the current user as the unique user for any tools that are not issued... if more than one user has checkouts at pockets that need confirmation manually, get the user and go from there
                                        var firstUserId = pocketsNeedingConfirm.FirstOrDefault(pnc => pnc.ToolData.IsIssued)?.ToolData.IssuedTool.Employee.Id ?? -1;
                                        // When every candidate is issued to the employee of the
                                        // first issued pending pocket, one person returned them
                                        // all, so the pockets are confirmed in place. With no
                                        // issued pending pocket the ID is -1.
                                        if (potentialReturnsCausedBySystemSaw.All(p => p.ToolData.IsIssuedForEmployee(firstUserId)))
                                        {
                                            // all tools returned by same user
                                            //all tools left can simply be confirmed into their location
                                            foreach (var rescue in pocketsNeedingConfirm.ToList())
                                            {
                                                rescue.Issued = false;
                                                rescue.Confirmed = true;
                                            }
                                            pocketsNeedingConfirm.Clear(); // basically, we moved all the tools to their rightful pockets
                                        }
                                        else
                                        {
                                            // some could be returned by different users, we don't know which tools go to which user for certain, manual confirm
                                            setsNeedingManualConfirm.Add(new ToolConfirmSet { HasUnique = false, ReturnCandidates = potentialReturnsCausedBySystemSaw, PocketsNeedingConfirm = pocketsNeedingConfirm.ToList(), HasOtherUsers = true });
                                            pocketsNeedingConfirm.Clear(); // we are done with these pockets, we sorted what we could
                                        }
                                    }
                                }
                                else
                                {
                                    //there is at least one unique tool that doesn't not have info about who is the condidate to return the tool
                                    // need manual confirm
                                    setsNeedingManualConfirm.Add(new ToolConfirmSet { HasUnique = true, ReturnCandidates = potentialReturnsCausedBySystemSaw, PocketsNeedingConfirm = pocketsNeedingConfirm.ToList(), HasOtherUsers = true });
                                    // This set carries every candidate, not only the current
                                    // user's, because both a unique tool and other users are
                                    // involved.
                                    pocketsNeedingConfirm.Clear(); // we are done with these pockets, we sorted what we could
                                }
                            }
                        }
                    }
                }
            }
            return setsNeedingManualConfirm;
        }

        /// <summary>
        /// Shows the manual-resolve dialog for the unsettled sets and tools needing verification.
        /// The whole drawer list is passed only when one of the force flags is set; otherwise null
        /// is passed. The only call in this class passes cancelProcess false.
        /// </summary>
        private void ManualResolveUnconfirmPockets(int drawerNumber, List<ToolConfirmSet> setsNeedingManualConfirm, List<ToolDetectData> toolsNeedingVerify, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess, bool forceValidateOfUndefinedStatuses = false, bool forceValidateAllUsers = false)
        {
            if (!cancelProcess)
            {
                // The dialog's callback reports whether it was cancelled, and that result is
                // carried into the rest of the chain.
                new ManualResolveUnconfirmedPocketsVM(drawerNumber, setsNeedingManualConfirm, toolsNeedingVerify, mInfo, mDrawerChangeEventProvider, x => {
                                                                                                                OnManualResolveUnconfirmedPocketsResult(drawerNumber, drawerCache, isPostDrawerClose, x);
                                                                                                            },
                                                                forceValidateOfUndefinedStatuses || forceValidateAllUsers ? drawerCache : null,
                                                                forceValidateAllUsers
                                                                );
            }
            else
            {
                // On cancel the dialog is skipped, and the return-others step also skips its
                // prompt because cancelProcess is true.
                HandleReturnOtherUsersToolsPrompt(drawerNumber, drawerCache, isPostDrawerClose, cancelProcess);
            }
        }

        /// <summary>
        /// Continues the chain after the dialog, in the same order as the path without a dialog.
        /// </summary>
        private void OnManualResolveUnconfirmedPocketsResult(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, bool cancelProcess)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.HardwareToolDetectionMonitorManualResolve, mInfo,
                () => HandleReturnOtherUsersToolsPrompt(drawerNumber, drawerCache, isPostDrawerClose, cancelProcess),
                ProcessNextDetectionQueueEntry);
        }

        /// <summary>
        /// Turns the drawer's flags into tool changes. Entries detected as removed but shown as in
        /// the database are issued; entries detected as present but issued in the database are
        /// returned only when confirmed and, if required, verified. Wrong-tool statuses are set or
        /// cleared, and all changed tools are written in one update. Returns whether every such
        /// return went through.
        /// </summary>
        private bool FinalizeDrawerDetectionProcessing(int drawerNumber, List<ToolDetectData> drawerCache, bool isPostDrawerClose, out bool toolIssuedOrReturned)
        {
            var timeNow = DateTime.UtcNow;
            var allReturnsVerified = true;
            toolIssuedOrReturned = false;
            var unexpectedItems = false;
            var wrongRoiList = new List<WcfRoi>();
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var roiGetter = new WcfRoiGetter(dbConnection);
                foreach (var dpc in drawerCache)
                {
                    // Issued here is the detection and dialog result, compared against the
                    // database state in ToolData.IsIssued.
                    if (dpc.Issued)
                    {
                        // Removed but already issued in the database means no change, so nothing
                        // is written.
                        if (!dpc.ToolData.IsIssued)
                        {
                            toolIssuedOrReturned = true;
                            // After a NeedsConfirm status is cleared, the tool is issued to the
                            // employee stored in that status, falling back to the current user
                            // when none is stored.
                            if (dpc.ClearNeedsConfirmIfIssued)
                            {
                                // Only entries flagged ClearNeedsConfirmIfIssued look up an
                                // existing NeedsConfirm status; without one the issue goes to the
                                // current employee.
                                var tsd = dpc.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm);
                                if (tsd != null)
                                {
                                    var employeeId = tsd.ToolStatus.Info ?? mInfo.CurrentEmployee.Id;
                                    tsd.Clear();
                                    dpc.ToolData.IssueOne(new WcfEmployee{Id = employeeId}, mInfo.EventInfo, dpc.IssueVerified);
                                }
                                else
                                {
                                    dpc.ToolData.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, dpc.IssueVerified);
                                }
                            }
                            else
                            {
                                dpc.ToolData.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, dpc.IssueVerified);
                            }

                            dpc.IssueVerified = false;
                            dpc.RequiresVerifyToIssue = false;
                        }
                    }
                    else if (dpc.ToolData.IsIssued)
                    {
                        // Set as soon as a tool issued in the database is found back in the
                        // drawer, even when its return is held back below.
                        toolIssuedOrReturned = true;
                        if (dpc.Confirmed)
                        {
                            // A return that needs verification waits until ReturnVerified is set;
                            // the entry stays issued and makes this method return false.
                            if (!dpc.RequiresVerifyToReturn || dpc.ReturnVerified)
                            {
                                dpc.ToolData.Return(dpc.ReturnVerified);
                                dpc.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm)?.Clear();
                                dpc.ReturnVerified = false;
                                dpc.RequiresVerifyToReturn = false;
                            }
                            else
                            {
                                // The tool stays issued, and its flags are kept so a later pass
                                // can complete the return.
                                allReturnsVerified = false;
                                Log.Write($"Not returning tool id {dpc.ToolData.ToolInfo.ID} ({dpc.ToolData.MasterTool.PartNumber}) since it was not verified");
                            }
                        }
                        else
                        {
                            allReturnsVerified = false;
                            Log.Write($"Not returning tool id {dpc.ToolData.ToolInfo.ID} ({dpc.ToolData.MasterTool.PartNumber}) since it was not confirmed");
                        }
                    }

                    // Every entry's WrongTool status is brought in line with the Wrong flag, and
                    // each wrong pocket's ROI is collected for the locator overlay.
                    if (dpc.Wrong)
                    {
                        unexpectedItems = true;
                        dpc.ToolData.ActivateStatus(ToolStatuses.WrongTool, mInfo.CurrentEmployee, null);
                        wrongRoiList.Add(roiGetter.GetByPrimaryKey(dpc.ToolData.PocketInfo.ROIID));
                    }
                    else
                    {
                        dpc.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool)?.Clear();
                    }

                    // ClearNeedsConfirmIfIssued survives a drawer-open pass but is cleared once
                    // the drawer has closed.
                    if (isPostDrawerClose)
                    {
                        dpc.ClearNeedsConfirmIfIssued = false;
                    }
                }
            }

            if (unexpectedItems)
            {
                // The sound is chosen by offsetting from the drawer 1 entry; for example, drawer 3
                // plays the entry two after Drawer1WrongToolsError.
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Drawer1WrongToolsError + drawerNumber - 1, null, SoundInfo.PlayOptions.Once));
                new ToolboxOverlayEventWrapper(new ToolLocatorVM(mInfo, wrongRoiList, drawerNumber, mInfo.Device.SerialNumber, $"{GUIStrings.Incorrect} {GUIStrings.Tool}", false, true, null, null, false, null), 
                    mInfo, mDrawerChangeEventProvider, null, true, false, false, true, false, true);
                Log.Write($"Wrong tool summary drawer {drawerNumber}:\n{string.Join("\n", drawerCache.Where(dc => dc.Wrong).Select(dc => $"{dc.Id}/{dc.ToolData.MasterTool.PartNumber}; {dc.DetectionResult.LogInfo()}; {dc.WrongCause}; {(dc.ToolData.ToolInfo.ColorTag.HasValue ? $"expected:{dc.ToolData.ToolInfo.ColorTag.Value:X}" : string.Empty)}"))}");
            }
            else
            {
                Log.Write($"Wrong tool summary drawer {drawerNumber}: no wrong tools");
            }

            // Only tools whose data changed in this pass are sent, all with the same timestamp.
            var updates = drawerCache.Where(ddr => ddr.ToolData.IsChanged).Select(ddr => ddr.ToolData.WcfUpdate(timeNow, mInfo.CurrentEmployee)).ToList();
            // The session summary is launched even when the update list is empty.
            SessionSummaryFactory.CreateToolIssueSessionSummaryVM(updates, mInfo).Launch();

            // A failed update leaves the database unchanged for this batch and shows a prompt to
            // reopen and close the drawer instead of throwing.
            if (updates.Count > 0)
            {
                try
                {
                    new ToolChangeLocalUpdater(updates, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(mInfo.CurrentEmployee.Id, mInfo.EventManager, mInfo.DbConnectionString); //tools updated
                }
                catch (ToolControlValidationException ve)
                {
                    // A not-found tool ID below 100000 gets the message that tools are updating
                    // after training and a drawer-specific sound; the cache is not invalidated in
                    // that case.
                    if (ve.ValidationErrors.Any(e => e.Field == FieldTypes.ToolId && e.Type == ValidationErrorTypes.NotFound && e.ItemId < 100000))
                    {
                        new MessageOverlayVM($"{GUIStrings.ToolsUpdatingAfterTraining}\n{string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, drawerNumber)}", mInfo, null, 15).Launch();
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Drawer1ToolNotFound + drawerNumber - 1, null, SoundInfo.PlayOptions.Once));
                    }
                    else
                    {
                        Log.Write(ve.Message);
                        // Other validation failures invalidate the drawer cache so the next pass
                        // reloads pockets and tools.
                        ShowToolboxModifiedPocketsAfterTrainingError(drawerNumber);
                    }
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and handled the same way as a general
                    // validation failure.
                    Log.Write(ex);
                    ShowToolboxModifiedPocketsAfterTrainingError(drawerNumber);
                }
            }
            // Returned even after a failed update, because it reflects which returns this pass
            // allowed, not whether they were saved.
            return allReturnsVerified;
        }

        /// <summary>
        /// Marks the drawer stale so the next access rebuilds it from the database, then shows a
        /// toolbox error whose title asks the user to open and close that drawer.
        /// </summary>
        private void ShowToolboxModifiedPocketsAfterTrainingError(int drawerNumber)
        {
            mAllDrawerDataCacheIsValid[drawerNumber - 1] = false;
            var message = string.Format(GUIStrings.OpenAndCloseTargetDrawerPrompt, drawerNumber);
            new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.ToolboxIO, ConditionLocations.SnapStarter, null), mInfo, titleOverride: message).Launch();
        }
    }
}
