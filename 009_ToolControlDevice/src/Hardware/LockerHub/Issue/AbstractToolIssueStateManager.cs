/*
 * Runs a tool-issue workflow for a cabinet as an ordered task list. Each step calls NextTask to
 * move on. Tools are first picked, either from a preselected list that must pass certification,
 * assignment, lockout and issue-rule checks, or from a selection screen. A work location may be
 * chosen next. The workflow then loops: it takes a batch, lets the derived class open its doors,
 * commits the issue, and rebuilds the task list while selected tools remain.
 * mSelectedToolsForIssue holds the remaining queue and mCurrentlyProcessingTools the current
 * batch, while mUpdateList and mIssuedCompleteTools collect results for the summary and receipt.
 * In tag-scan mode a scan-event subscription checks that the removed tool's tag matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using ToolControlDevice.IssueRules;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.ToolCrib;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using GuiShared.ViewModels;
using System.Windows;
using static GuiShared.Events;
using System.Drawing;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    /// <summary>
    /// This class handles the issue of tools to employees
    /// </summary>
    public abstract class AbstractToolIssueStateManager : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Supplied by the caller; this class reads it only for the receipt's primary header.
        /// </summary>
        protected readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// Working tool list for the session employee at this device location. Candidates come from
        /// it, issue changes are made on its tools, and CleanupTasks disposes it.
        /// </summary>
        private readonly DelayedCommitToolDisplayListVM mToolList;
        /// <summary>
        /// Tools to issue without a selection screen, from the constructor or a summary scan.
        /// Certification failures are removed from it, and a cancelled check clears it.
        /// </summary>
        private List<ToolDisplay> mPreselectedIssueTools;
        /// <summary>
        /// The batch being opened and committed now: either one tool or every FlexHub tool left in
        /// the queue. Null when nothing remains.
        /// </summary>
        protected List<ToolDisplay> mCurrentlyProcessingTools;
        /// <summary>
        /// Remaining tools to issue, already sorted. AssignSelectedIssuedTools leaves it null, and
        /// batching can leave it empty. Later steps test Count &gt; 0, so both states mean nothing
        /// is left.
        /// </summary>
        private List<ToolDisplay> mSelectedToolsForIssue;
        /// <summary>
        /// Collects commit update records across all batches. The summary is built from it, and an
        /// empty list disables receipt printing.
        /// </summary>
        private List<WcfToolChangeUpdate> mUpdateList = new();
        /// <summary>
        /// Tools of batches whose commit returned an update list; these are what the receipt
        /// prints.
        /// </summary>
        private readonly List<ToolDisplay> mIssuedCompleteTools = new();

        /// <summary>
        /// Set from the IssueTagScan confirm option. Tagged tools then go one per batch and need
        /// their tag scanned.
        /// </summary>
        private readonly bool mForceIssueTagScan;
        /// <summary>
        /// Set from the TakeAllTools scan action. It lets a compartment scan on the summary screen
        /// start another issue.
        /// </summary>
        private readonly bool mAllowSummaryScan;

        /// <summary>
        /// Set once an employee comes back from the work location prompt, so rebuilt task lists do
        /// not prompt again.
        /// </summary>
        private bool mWorkLocationSelected;
        private readonly IssuedToolCertificationChecker mCertificationChecker;
        
        //Door specific within process
        protected List<int> mDoorAddressesToOpen;
        /// <summary>
        /// Compartment numbers whose doors reported open in the current batch. It is reset per
        /// batch and read under mDoorsReportedOpenLock.
        /// </summary>
        protected List<int> mDoorsReportedOpenAtLeastOnce;
        protected bool mDoorOpenFailureReported;
        /// <summary>
        /// The summary passes its display item only when this is Success, and the final task
        /// reports it as the workflow result.
        /// </summary>
        protected ConditionCodes mDoorCondition;

        //for issues with ToolScanActionOption.TagScan set
        protected readonly object mDoorsReportedOpenLock = new object();
        /// <summary>
        /// Volatile because the scan handler runs on a background thread while the workflow thread
        /// also reads and writes it.
        /// </summary>
        protected volatile bool mWaitingForTagScan;
        /// <summary>
        /// Cleared per batch and after a wrong-tool scan, so a fresh warning can play.
        /// </summary>
        protected bool mTagScanWarningPlayed;
        /// <summary>
        /// Id of the tool whose tag must be scanned. Any value above zero means the scan
        /// subscription is active; -1 means no scan is expected.
        /// </summary>
        private int mExpectedTagId = -1;
        /// <summary>
        /// Serialises the issue-time scan handler and the summary scan handler.
        /// </summary>
        private readonly object mScanLock = new();

        /// <summary>
        /// Set only by ReportUnscannableTag when the user cancels the issue of the current batch;
        /// cleared per batch.
        /// </summary>
        protected bool mIssueWasCancelled;
        protected DateTime mIssueCancelTimeStamp;

        /// <summary>
        /// Wrong-tool overlay from the latest scan. The next scan and cleanup cancel it.
        /// </summary>
        private ToolDisplayWithOptionsVM mIncorrectTagOverlay;

        /// <summary>
        /// Builds the working tool list and certification checker for the session employee, and
        /// reads both option flags once from the device config.
        /// </summary>
        protected AbstractToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null) : base(info)
        {
            mPreselectedIssueTools = preSelectedTools;
            mToolDisplayCache = toolDisplayCache;
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
            mCertificationChecker = new IssuedToolCertificationChecker(mInfo, mInfo.SessionEmployee.Id);

            mForceIssueTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.IssueTagScan);
            mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.TakeAllTools);
        }

        /// <summary>
        /// Order matters: work location is only asked after tools exist, the batch is chosen before
        /// doors open, and the commit follows door access. OnTransactionProcessCompleted reuses
        /// this list to loop. By then tools are already selected and the location is already set,
        /// so the first two steps just advance.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectToolsForIssue,
                SelectWorkLocation,
                DetermineToolsToProcessNext,
                RemoveToolsFromBin,
                HandleToolIssue,
                ShowSummary,
                CleanUp,
                ReportPendingHardwareError
            };
        }

        /// <summary>
        /// Clears both tool lists so no later step processes tools, then runs cleanup. The finally
        /// block ends the cycle with a non-restartable failure even if cleanup throws.
        /// </summary>
        private void TaskLaunchExceptionHandler()
        {
            try
            {
                mSelectedToolsForIssue = null;
                mCurrentlyProcessingTools = null;
                CleanupTasks();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                //If there is an exception, cancel the cycle
                NextTask(new ConditionInfo(ConditionCodes.FailureNonRestartable, ConditionLocations.ToolIssueStateManagerStartTaskLaunchException), true);
            }
        }

        protected abstract List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress);
        /// <summary>
        /// Opens the batch's doors with the given instructions and user-selectable errors. The
        /// result goes to the callback, and any non-Success result sends the workflow to summary
        /// and cleanup.
        /// </summary>
        protected abstract void HardwareSpecificAccessProcess(string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors, Action<ConditionInfo> callback);

        /// <summary>
        /// Task-list entry point; it always starts with certification not yet confirmed.
        /// </summary>
        private void SelectToolsForIssue()
        {
            SelectToolsForIssue(false);
        }

        /// <summary>
        /// Three paths: tools already queued from an earlier pass advance at once; preselected
        /// tools get certification checks and then the check chain; otherwise the user picks from a
        /// selection screen.
        /// </summary>
        private void SelectToolsForIssue(bool certificationConfirmed)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManagerSelectToolsForIssueTask, mInfo, () =>
            {
                // Reached on passes after the task list was rebuilt, when the queue still holds
                // tools.
                if (mSelectedToolsForIssue?.Count > 0) //Preselected Issue Tools are already assigned from constructor
                {
                    NextTask(null, true);
                }
                else if (mPreselectedIssueTools?.Count > 0)
                {
                    // Tools assigned to other users are included because a preselected tool may be
                    // one of them.
                    var candidateTools = GetListOfCandidatesForIssue(true);

                    // Certification checks run asynchronously and call back into this method with
                    // true when they are done.
                    if (!certificationConfirmed)
                    {
                        //Do NOT move this inside the HandleCheck methods - they can follow different paths
                        //Preslected Kits will have muliple entries, so checking cert for each check is needed
                        ValidatePreselectedToolCerts(new Queue<ToolDisplay>(mPreselectedIssueTools));
                        return;
                    }

                    var preselectedList = new List<ToolDisplay>();

                    // Keeps only preselected ids that are still candidates (in a compartment and
                    // not issued). Each match is removed from the candidates, so a repeated id
                    // matches once. For example, preselected [A, A, B] with candidates A and B
                    // gives [A, B].
                    foreach (var preselect in mPreselectedIssueTools)
                    {
                        var tool = candidateTools.FirstOrDefault(c => c.Id == preselect.Id);

                        if (tool != null)
                        {
                            preselectedList.Add(tool);
                            candidateTools.Remove(tool);
                        }
                    }

                    // Chain: assigned-tool check, then lockout-status check, then issue rules. A
                    // lockout callback drops the tools it names and moves on to the next check.
                    // Any cancel goes to CancelPreselectedIssue.
                    void RunValidations()
                    {
                        IssueCheckAssignedToolVM.HandleCheckForAssignedTool(preselectedList, mInfo, RunCheck4, LockOutToolsWithRedo, CancelPreselectedIssue);
                    }
                    void RunCheck4()
                    {
                        IssueCheckStatusLockoutVM.HandleCheckForIssuedLockOutStatus(preselectedList, mToolList.Tools.ToList(), mInfo, RunCheck5, LockOutToolsWithRedo2, CancelPreselectedIssue);
                    }

                    void RunCheck5()
                    {
                        IssueRulesEngine.CheckIssueRules(mInfo, preselectedList, RunRulesCallback, RunRulesLockoutCallback, CancelPreselectedIssue);
                    }

                    // If every tool was dropped, AssignSelectedIssuedTools leaves the queue null
                    // and later steps skip door and commit work.
                    void RunRulesCallback()
                    {
                        AssignSelectedIssuedTools(preselectedList);
                        NextTask(null, true);
                    }

                    void RunRulesLockoutCallback(List<ToolDisplay> lockedOutTools)
                    {
                        foreach (var tool in lockedOutTools)
                        {
                            preselectedList.Remove(tool);
                        }

                        AssignSelectedIssuedTools(preselectedList);
                        NextTask(null, true);
                    }

                    void LockOutToolsWithRedo(List<ToolDisplay> lockedOutTools)
                    {
                        foreach (var tool in lockedOutTools)
                        {
                            preselectedList.Remove(tool);
                        }

                        RunCheck4();
                    }

                    void LockOutToolsWithRedo2(List<ToolDisplay> lockedOutTools)
                    {
                        foreach (var tool in lockedOutTools)
                        {
                            preselectedList.Remove(tool);
                        }

                        RunCheck5();
                    }
                    
                    // Clearing prevents reuse. The queue stays unassigned, so the doors and commit
                    // are skipped.
                    void CancelPreselectedIssue()
                    {
                        mPreselectedIssueTools.Clear();
                        NextTask(null, true);
                    }

                    RunValidations();
                }
                else //(mPreselectedIssueTools == null) 
                {
                    List<ToolDisplay> candidateTools = null;
                    List<ToolDisplay> selectedTools = null;

                    // Excludes tools assigned to another employee.
                    candidateTools = GetListOfCandidatesForIssue(false);

                    Log.Write($"Showing user {candidateTools.Count} options for issue with {selectedTools?.Count ?? 0} preselected");

                    if (mInfo.GuiType == GuiTypes.LockerHub)
                    {
                        // The LockerHub GUI uses a rolled-up selector fed the whole tool list
                        // instead of the candidate list.
                        new IssueToolRolledUpSelectVM(GUIStrings.LockerHubSelectIssuedToolsPrompt, mToolList.Tools.ToList(), mInfo, (t) =>
                        {
                            Log.Write($"User selected {t?.Count ?? 0} tools for issue");

                            AssignSelectedIssuedTools(t);
                            NextTask(null, true);
                        }).Launch();
                    }
                    else
                    {
                        new IssueToolSelectVM(mInfo, candidateTools, selectedTools, mToolList.Tools.ToList(), true, (t) =>
                        {
                            Log.Write($"User selected {t?.Count ?? 0} tools for issue");

                            AssignSelectedIssuedTools(t);
                            NextTask(null, true);
                        }, GUIStrings.LockerHubSelectIssuedToolsPrompt, 15, mCertificationChecker).Launch();
                    }
                }
            }, TaskLaunchExceptionHandler);
        }

        /// <summary>
        /// Checks one tool per call: it dequeues a tool, starts the async check and returns. The
        /// callback calls this method again with the same queue. For a queue [A, B], A is checked,
        /// its callback checks B, and B's callback finds the queue empty and resumes selection with
        /// true. If the callback throws, the preselected list is cleared, so the resumed selection
        /// falls through to the selection screen.
        /// </summary>
        private void ValidatePreselectedToolCerts(Queue<ToolDisplay> toolSelectQueue)
        {
            //Sonar: We need a recursive loop and not a for or while loop
            while (toolSelectQueue.Count > 0)
            {
                var tool = toolSelectQueue.Dequeue();

                mCertificationChecker.Check(tool, 15, (allow) =>
                {
                    try
                    {
                        if (!allow)
                        {
                            // Removes the tool so the candidate matching in SelectToolsForIssue
                            // never picks it up.
                            mPreselectedIssueTools.Remove(tool);

                            Log.Write($"Certification check failed for Tool/Master {tool.Id}/{tool.MasterTool.Id}");
                        }

                        ValidatePreselectedToolCerts(toolSelectQueue);
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                        mPreselectedIssueTools.Clear();
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                            SelectToolsForIssue(true);
                        });
                    }
                }, null);

                return;
            }

            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => 
            {
                //We want to run the next workflow level in a background thread so opening overlays there don't throw thread exceptions
                SelectToolsForIssue(true);
            });
        }

        /// <summary>
        /// With tag scanning on, tagged tools come first (descending on a bool puts true first),
        /// then by compartment number. For example, tagged door 7 and untagged doors 2 and 5 give
        /// 7, 2, 5. Otherwise the order is ascending compartment number. A null or empty selection
        /// leaves the queue null.
        /// </summary>
        private void AssignSelectedIssuedTools(List<ToolDisplay> selectedTools)
        {
            if (selectedTools?.Count > 0)
            {
                if (mForceIssueTagScan)
                {
                    mSelectedToolsForIssue = selectedTools.OrderByDescending(t => t.ToolInfo.Tag != null).ThenBy(t => t.CompartmentInfo.CompartmentNumber).ToList();
                }
                else
                {
                    //We do not require FX doors to open in sequential order, LH doors still need to open order in order to process mBins command
                    mSelectedToolsForIssue = selectedTools.OrderBy(t => t.CompartmentInfo.CompartmentNumber).ToList();
                }
            }
            else
            {
                mSelectedToolsForIssue = null;
            }
        }

        /// <summary>
        /// Picks the next batch. A LockerHub tool, or a tagged tool in tag-scan mode, goes alone.
        /// If the first tool is FlexHub, every FlexHub tool in the queue is taken together, even
        /// ones after LockerHub tools. For example, [FX1, LH2, FX4] gives batch [FX1, FX4] and
        /// leaves [LH2].
        /// </summary>
        private void DetermineToolsToProcessNext()
        {
            if (mSelectedToolsForIssue?.Count > 0)
            {
                //If we are dealing with ANY LH compartments or this is a tag scan flow, we just do 1 at a time
                if (!mSelectedToolsForIssue[0].CompartmentInfo.Type.IsFlexHubCompartment() || (mForceIssueTagScan && mSelectedToolsForIssue[0].ToolInfo.Tag != null))
                {
                    mCurrentlyProcessingTools = new List<ToolDisplay> { mSelectedToolsForIssue[0] };
                    // Can leave an empty list rather than null; callers check Count > 0, so both
                    // behave the same.
                    mSelectedToolsForIssue.RemoveAt(0);
                }
                else //They are all FX (at least the next one is)
                {
                    mCurrentlyProcessingTools = mSelectedToolsForIssue.Where(t => t.CompartmentInfo.Type.IsFlexHubCompartment()).ToList();
                    mSelectedToolsForIssue.RemoveAll(t => t.CompartmentInfo.Type.IsFlexHubCompartment());

                    if (mSelectedToolsForIssue.Count == 0)
                    {
                        mSelectedToolsForIssue = null;
                    }
                }
            }
            else
            {
                mCurrentlyProcessingTools = null;
            }

            NextTask(null, true);
        }

        /// <summary>
        /// Prompts only when tools are queued and no location is set yet.
        /// </summary>
        private void SelectWorkLocation()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManagerSelectWorkLocation, mInfo, () =>
            {
                if (mSelectedToolsForIssue != null && !mWorkLocationSelected)
                {
                    // A null employee ends the workflow with a non-restartable failure. A non-null
                    // employee stores the location, work order and related data on the event info.
                    new WorkLocationSelectManager(mInfo, mInfo.DeviceLocation.Id, mInfo.CurrentEmployee, mInfo.EventInfo.DeviceParentLocationId, (employee, workLocationParentId, workLocation, location, workOrder) =>
                    {
                        //Our biggest worry here is timeout, we need to abort if that happens, we don't care about null employee result
                        //We don't want to set mWorkerLocationSelected inside the email/pin possible multiple iterations by error checking
                        if (employee != null)
                        {
                            mWorkLocationSelected = true;
                            mInfo.EventInfo.UpdateWorkLocationData(workLocationParentId, workLocation, location, workOrder);
                            NextTask(null, true);
                            return;
                        }

                        NextTask(new ConditionInfo(ConditionCodes.FailureNonRestartable, ConditionLocations.ToolIssueStateManagerSelectWorkLocation), true);

                    }, true, 15, true);
                }
                else
                {
                    NextTask(null, true);
                }
            });
        }

        /// <summary>
        /// Marks each batch tool as issued to the session employee on the working list's objects
        /// and updates their children. It then commits the whole working list and hands the result
        /// to OnTransactionProcessCompleted. A batch emptied by a cancelled tag scan issues
        /// nothing, but the commit still runs.
        /// </summary>
        private void HandleToolIssue()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManagerHandleToolIssueTask, mInfo, () =>
            {
                if (mCurrentlyProcessingTools != null)
                {
                    foreach (var tool in mCurrentlyProcessingTools)
                    {
                        //We assign ahead of commit because otherwise the commit change removes from issue list
                        tool.IssueOne(mInfo.SessionEmployee, mInfo.EventInfo);
                        mToolList.HandleChildrenWhenParentChanges(tool);
                    }

                    Log.Write($"Issuing tools (ID/DOOR): {string.Join(",", mCurrentlyProcessingTools.Select(it => $"{it.Id}/{it.CompartmentInfo?.CompartmentNumber}"))}");
                    
                    //This will log the tool change to the database, create WcfToolChangeUpdate list and tally the WcfSQLUpitTransaction for user
                    new ToolCribTransactionCommitProcess(mToolList.Tools.ToList(), new List<IToolDisplay>(0), mInfo, mInfo.DeviceLocation.Id, mInfo.SessionEmployee, mInfo.DeviceConfig, null, null)
                        .Start(OnTransactionProcessCompleted);
                }
                else
                {
                    NextTask(null, true);
                }
            }, TaskLaunchExceptionHandler);
        }

        protected virtual void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
            //This method allows derived classes to process certain ConditionCodes that require an abort
            //For example when returning a MCM bin, after door close we don't need to do WCF update tool comment if the call fails
        }

        /// <summary>
        /// The derived-class hook runs first. Batch tools count toward the receipt only when the
        /// commit returned an update list. The reload lets the next batch and the summary see
        /// committed state. The commit's result condition becomes the step outcome.
        /// </summary>
        private void OnTransactionProcessCompleted(CommitProcessResults results)
        {
            CommitProcessResultsSpecificProcessing(results);

            //Check for serious comms error
            if (results?.UpdateList != null)
            {
                mUpdateList.AddRange(results.UpdateList);
                mIssuedCompleteTools.AddRange(mCurrentlyProcessingTools);
            }

            mToolList.ReloadAllChangedTools();

            //If there are still more tools to issue, we need to change the task list dynamically
            if (mSelectedToolsForIssue?.Count > 0)
            {
                // Rebuilding the task list starts the sequence again, so the next batch gets its
                // own door and commit steps.
                AlterTaskList(MakeTaskList());
            }

            NextTask(results.Result, true);
        }

        /// <summary>
        /// Resets per-batch flags and gets the user-selectable errors for the first tool's
        /// compartment. In tag-scan mode the batch holds one tool, so that is its compartment.
        /// </summary>
        private void RemoveToolsFromBin()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManagerOpenDoorTask, mInfo, () =>
            {
                if (mCurrentlyProcessingTools == null)
                {
                    NextTask(null, true);
                    return;
                }

                mTagScanWarningPlayed = false;
                mIssueWasCancelled = false;

                var supportedUserErrors = GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(mCurrentlyProcessingTools[0].CompartmentInfo.CompartmentNumber);

                string userInstructions = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";

                if (mForceIssueTagScan && mCurrentlyProcessingTools[0].ToolInfo.Tag != null)
                {
                    // Runs before mExpectedTagId is set, because unsubscribing resets it to -1. It
                    // also removes any earlier subscription so the handler is not attached twice.
                    UnsubscribeFromProcessedScanEvent();

                    mWaitingForTagScan = true;
                    mExpectedTagId = mCurrentlyProcessingTools[0].Id;

                    mInfo.EventManager.GetEvent<ProcessedScanEvent>().Subscribe(OnProcessedScanEvent, ThreadOption.BackgroundThread, true);
                    userInstructions = $"{GUIStrings.RemoveTool}.  🠊 {GUIStrings.ScanTag}. 🠊 {GUIStrings.CloseDoor}.";

                    //Allow issue cancel
                    supportedUserErrors.Add(FxDoorOperationCancelReasons.ToolReturnedToEmployee);
                    supportedUserErrors.Add(FxDoorOperationCancelReasons.UnableToScanTag);
                }
                else
                {
                    mExpectedTagId = -1;
                    mWaitingForTagScan = false;
                    userInstructions = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";
                }

                mDoorOpenFailureReported = false;
                
                //Need to open doors low to high for LH cabinet
                mDoorAddressesToOpen = mCurrentlyProcessingTools.Select(it => it.CompartmentInfo.CompartmentNumber).ToList(); 
                Log.Write($"About to open doors: {string.Join(",", mDoorAddressesToOpen)}");

                // Taken under the same lock used when reading the set, since door reports may
                // arrive on another thread.
                lock (mDoorsReportedOpenLock) //Could throw thread exception otherwise
                {
                    //Reset
                    mDoorsReportedOpenAtLeastOnce = new List<int>();
                }

                HardwareSpecificAccessProcess(userInstructions, supportedUserErrors, OnHardwareSpecificAccessProcessComplete);
            }, TaskLaunchExceptionHandler);
        }

        /// <summary>
        /// On failure, the given step list runs summary and cleanup and then passes the hardware
        /// result on as the outcome. The call after the if advances in both cases.
        /// </summary>
        private void OnHardwareSpecificAccessProcessComplete(ConditionInfo result)
        {
            if (result.Condition != ConditionCodes.Success)
            {
                Log.Write($"Hardware returned error during issue, altering task list to clean up and show summary");
                //Perform final bookkeeping task as needed - we don't count on doors closing to return an error
                AlterTaskList(new List<Action>
                {
                    ShowSummary,
                    CleanUp,
                    () => NextTask(result, true)
                });
            }

            NextTask(null, true);
        }

        /// <summary>
        /// Acts only while a tag scan is still awaited. It flags each batch tool with InfoConflict.
        /// With cancel set, it logs one cancelled record per tool, all with the same timestamp, and
        /// empties the batch so HandleToolIssue issues nothing. Without cancel, the tools are still
        /// issued, but flagged.
        /// </summary>
        protected void ReportUnscannableTag(bool cancelIssueAndReturnTool)
        {
            if (mWaitingForTagScan)
            {
                UnsubscribeFromProcessedScanEvent();

                mCurrentlyProcessingTools.ForEach(t =>
                {
                    t.ActivateStatus(ToolStatuses.InfoConflict, mInfo.CurrentEmployee);
                });

                mWaitingForTagScan = false;

                if (cancelIssueAndReturnTool)
                {
                    mIssueWasCancelled = true;
                    mIssueCancelTimeStamp = DateTime.UtcNow;

                    //We log this like the read did not occur during the issue.  The don't see PASSTAG records - either not read or defective logs
                    mInfo.SaveEventLogsToDatabase(mCurrentlyProcessingTools.Select(t => IssuedToolLogBuilder.Cancelled(mIssueCancelTimeStamp, t.Id, t.HomeLocation.Id, t.CompartmentInfo.CompartmentNumber, mInfo.EventInfo)).ToList());
                    mCurrentlyProcessingTools.Clear();
                }
            }
        }

        /// <summary>
        /// The mExpectedTagId &gt; 0 guard means a second call does nothing until a new
        /// subscription is made.
        /// </summary>
        protected void UnsubscribeFromProcessedScanEvent()
        {
            if (mExpectedTagId > 0)
            {
                mExpectedTagId = -1;
                mInfo.EventManager.GetEvent<ProcessedScanEvent>().Unsubscribe(OnProcessedScanEvent);
            }
        }

        /// <summary>
        /// Each scan first cancels the overlay from the previous scan. Scans are ignored once no
        /// tag is expected. mExpectedTagId stays set after a correct scan, so a later wrong scan
        /// sets waiting back to true and needs another correct scan.
        /// </summary>
        private void OnProcessedScanEvent(UserScanData processedData)
        {
            //We must lock and do checks multiple times because there can be multiple scans happening during issue, but only 1 at a time handled
            lock (mScanLock)
            {
                //Always clear the overlay if multiple reads
                mIncorrectTagOverlay?.HardCancel();
                mIncorrectTagOverlay = null;

                if (mExpectedTagId <= 0)
                {
                    return;
                }

                //Handle case tag scanned is not expected tag
                if (processedData is BarCodeScanData<ToolDisplay> data)
                {
                    var tool = data.Item;
                    if (tool != null)
                    {
                        if (tool.Id == mExpectedTagId)
                        {
                            mWaitingForTagScan = false;
                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ExpectedToolScanned));

                            var currentTool = mCurrentlyProcessingTools.FirstOrDefault(t => t.Id == mExpectedTagId);

                            if (currentTool != null)
                            {
                                // Removes the InfoConflict status that ReportUnscannableTag may
                                // have set on this tool.
                                currentTool.GetToolStatusDisplay(ToolStatuses.InfoConflict)?.Clear();
                            }
                        }
                        else
                        {
                            mWaitingForTagScan = true;
                            mTagScanWarningPlayed = false; //Issue a new warning

                            // The OK choice has an empty action; the overlay simply closes.
                            mIncorrectTagOverlay = new ToolDisplayWithOptionsVM(GUIStrings.IncorrectToolScanned, null, mInfo, tool, new List<ScreenObjectSelectorDisplay>
                            {
                                new(GUIStrings.OK, () => { }, mInfo)
                            });

                            mIncorrectTagOverlay.Launch();

                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.IncorrectToolScanned));
                        }
                    }
                    else
                    {
                        // Tool barcode that did not resolve to a known tool.
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.UnrecognizedToolScanned));
                    }
                }
                else
                {
                    // Any scan that is not a tool barcode.
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.UnrecognizedToolScanned));
                }
            }
        }

        /// <summary>
        /// Keeps only batch tools whose compartment reported open at least once. For example, batch
        /// doors 3, 5 and 8 with reports for 3 and 8 keep the tools at 3 and 8. The field gets a
        /// new list, so the old list object is left unchanged.
        /// </summary>
        protected void RemoveIssuedToolsFromUnopenedDoors()
        {
            //If issue was cancelled after door open & withtdrawal verification completed
            Log.Write($"Checking for requested issue tools from doors that were never opened");

            lock (mDoorsReportedOpenLock)
            {
                var reallyProcessing = mCurrentlyProcessingTools.Where(it => mDoorsReportedOpenAtLeastOnce.Contains(it.CompartmentInfo.CompartmentNumber)).ToList();
                mCurrentlyProcessingTools = reallyProcessing;
            }

            Log.Write($"Issued tool count now {mCurrentlyProcessingTools.Count}");
        }

        /// <summary>
        /// Runs on a background task; the finally block advances even if building or showing the
        /// summary throws. Printing needs both a receipt printer and at least one update record.
        /// </summary>
        private void ShowSummary()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolIssueStateManagerShowSummaryTask, mInfo, () =>
            {
                try
                {
                    //Print support is enabled by the presence of a receipt printer
                    Action printReceiptCallback = null;

                    if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out var printerName))
                    {
                        printReceiptCallback = () => PrintToolIssueReceipt(printerName);
                    }

                    //The main purpose of this is filtering the list of issued tools when you bring back - displays tool issue method data (daily, valid time etc)
                    Func<UserScanData, bool> scanCallback = null;

                    if (mAllowSummaryScan)
                    {
                        scanCallback = HandleSummaryScan;
                    }

                    mUpdateList ??= new List<WcfToolChangeUpdate>(0);

                    //Doors opened, but may be issuing nothing.  Disable print
                    if (mUpdateList.Count == 0)
                    {
                        printReceiptCallback = null;
                    }

                    // Counts every tool in the working list issued to the current employee and not
                    // managed out of box. This includes tools issued before this session, not only
                    // this one.
                    var issuedQuantity = mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && !t.IsManagedOutOfBox);
                    string userStatusText;
                    System.Windows.Media.Brush userStatusBackground;

                    if (issuedQuantity == 0)
                    {
                        userStatusText = "✓ " + GUIStrings.NoToolsIssuedToYou;
                        // Brushes come from application resources: the okay style when nothing is
                        // issued, the warning style otherwise.
                        userStatusBackground = (System.Windows.Media.Brush)Application.Current.FindResource("StdOkayBrush");
                    }
                    else
                    {
                        userStatusText = $"🔧 {issuedQuantity} {GUIStrings.TotalIssuedToYou}";
                        userStatusBackground = (System.Windows.Media.Brush)Application.Current.FindResource("StdWarningBrush");
                    }

                    LaunchSummaryScreenAndWait(x => SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdateList, mInfo,
                       new List<IToolDisplay>(), 5, x.Item2, printReceiptCallback, mDoorCondition == ConditionCodes.Success ? x.Item1 : null, false, true, false, scanCallback, userStatusText, userStatusBackground));
                }
                finally
                {
                    NextTask(null, true);
                }
            });
        }

        /// <summary>
        /// Exceptions in cleanup are logged, and the workflow still advances.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                CleanupTasks();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            finally
            {
                NextTask(null, true);
            }
        }

        /// <summary>
        /// Also called from TaskLaunchExceptionHandler. It cancels the overlay, disposes the
        /// working list, clears the work location data and drops any scan subscription.
        /// </summary>
        private void CleanupTasks()
        {
            mIncorrectTagOverlay?.HardCancel();
            mIncorrectTagOverlay = null;
            mToolList?.Dispose();

            mInfo.EventInfo.UpdateWorkLocationData(null, null, null, null);

            UnsubscribeFromProcessedScanEvent();
        }

        /// <summary>
        /// Final step; mDoorCondition becomes the workflow's result.
        /// </summary>
        private void ReportPendingHardwareError()
        {
            //The benefit of doing it as a task is physical lock release after multiple door problems
            NextTask(new ConditionInfo(mDoorCondition, ConditionLocations.ToolIssueStateManagerReportPendingHardwareErrorTask), true);
        }

        /// <summary>
        /// Display strings are read before the handler runs. The receipt lists only
        /// mIssuedCompleteTools.
        /// </summary>
        private void PrintToolIssueReceipt(string printerName)
        {
            var employeeDisplayString = mInfo.CurrentEmployee?.DisplayName;
            var locationDisplayString = mInfo.CurrentLocation?.DisplayName;
            var workLocationDisplayString = mInfo.EventInfo?.WorkLocationDisplayString;

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolIssueStateManagerPrintReceipt, mInfo, () =>
            {
                new ReceiptMakerGeneric().PrintPortalReceipt(mInfo, GUIStrings.ReceiptGenericHeader,
                    printerName, mToolDisplayCache.PrimaryHeaderGetter(), mIssuedCompleteTools, null,
                    employeeDisplayString, locationDisplayString, workLocationDisplayString);
            });
        }

        /// <summary>
        /// Returns tools in a compartment and not issued. When the flag is false it also drops
        /// tools assigned to another employee. For example, a tool assigned to employee 12 is
        /// excluded for employee 7 when false and included when true.
        /// </summary>
        private List<ToolDisplay> GetListOfCandidatesForIssue(bool includeToolsAssignedToOtherUsers)
        {
            return mToolList.Tools.Where(t => t.CompartmentInfo != null && !t.IsIssued && (includeToolsAssignedToOtherUsers || (!t.AssignedEmployeeId.HasValue || t.AssignedEmployeeId == mInfo.CurrentEmployee.Id))).ToList();
        }

        /// <summary>
        /// Summary-screen scan handler. A compartment barcode whose tool is still a candidate
        /// becomes a single preselected tool, and the task list is rebuilt, so that tool goes
        /// through the certification and check chain and returns true. Other compartment cases play
        /// a spoken message and return false; non-compartment scans return false silently.
        /// </summary>
        private bool HandleSummaryScan(UserScanData scanData)
        {
            //It appears my scan events could theorically go off once issue but they are handling processed events
            lock (mScanLock)
            {
                if (scanData is BarCodeScanData<WcfCompartment> data)
                {
                    var compartment = data.Item;

                    if (compartment != null)
                    {
                        // Only inventory compartments hold a tool to issue. Other types get a
                        // spoken message instead.
                        if (compartment.Type.SupportsToolInventory())
                        {
                            if (compartment.ToolID.HasValue)
                            {
                                var tool = GetListOfCandidatesForIssue(true).FirstOrDefault(c => c.Id == compartment.ToolID.Value);

                                if (tool != null)
                                {
                                    mPreselectedIssueTools = new List<ToolDisplay> { tool }; //Only preselect 1 at a time since we might need to abort or continue to issue more than one
                                    AlterTaskList(MakeTaskList());
                                    return true;
                                }
                                else
                                {
                                    // The compartment's tool is not a candidate, for example
                                    // because it is already issued.
                                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ToolsIssuedPreviously));
                                }
                            }
                            else
                            {
                                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.ToolNotAssignedToCompartment));
                            }
                        }
                        else
                        {
                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.LockerHubAuditDropOffCompartmentMessage));
                        }
                    }
                }
            }

            return false;
        }
    }
}
