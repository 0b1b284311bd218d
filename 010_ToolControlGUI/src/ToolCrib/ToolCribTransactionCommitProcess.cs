/*
 * Runs the commit of a tool crib transaction as a fixed queue of steps. Each step receives the
 * finish type of the previous overlay and hands control on by calling ProcessNextTask, either
 * directly or as the callback of an overlay it launches. The steps are: return confirmed
 * in-process tools, run verification, inspection and complete-process prompts, handle returned
 * child tools, offer to clear flagged statuses, capture a signature, then build the updates and
 * run the updater. Each step runs as a background task, and the run ends through the finished
 * callback with a success, cancel or error result. The extension class at the end decides which
 * tools still need a verification prompt and launches ToolVerificationManager for them.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.ChangeLogging;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.Tools.Verifications;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Steps share mSignatureString, mUpdates and mUpdaterLogInfo, which fill in as the steps run
    /// and are read when the result is built. The queue is dequeued and never refilled, so one
    /// instance serves one run.
    /// </summary>
    public class ToolCribTransactionCommitProcess
    {
        private readonly List<ToolDisplay> mTools;
        /// <summary>
        /// Passed to the return overlay and to the session summary, alongside mTools.
        /// </summary>
        private readonly List<IToolDisplay> mConfirmedInProcessTools;
        private readonly IDisplayManagerInfo mInfo;
        private readonly WcfConfig mConfig;

        /// <summary>
        /// Set by Start. Every way the process ends goes through it, and because it is invoked with
        /// ?. a null callback ends the run silently.
        /// </summary>
        private Action<CommitProcessResults> mFinishedCallback;
        /// <summary>
        /// Stays null until FinishExecuteCommit builds it, so results reported before that step
        /// carry no update list.
        /// </summary>
        private List<WcfToolChangeUpdate> mUpdates;
        /// <summary>
        /// Set only by the signature pad callback. It stays null when the signature step is skipped
        /// or bypassed.
        /// </summary>
        private string mSignatureString;
        private LogInfo mUpdaterLogInfo;
        private readonly int? mLocalLocationId;
        private readonly WcfEmployee mResponsibleEmployee;

        /// <summary>
        /// Holds the remaining steps in run order. Each step is dequeued exactly once.
        /// </summary>
        private readonly Queue<Action<OverlayFinishTypes>> mTaskQueue;

        /// <summary>
        /// Optional. A null hook, or a hook returning Success, lets the commit go ahead.
        /// </summary>
        private readonly Func<ConditionInfo> mPreCommitIsValidHook;
        private readonly Action mCommitFailedHook;
        private readonly Action<(List<ToolDisplay> issues, List<ToolDisplay> returns)> mPrintReceiptCallback;
        private readonly bool mSkipSignatureStep;
        private readonly bool mSuppressSummaryScreen;
        /// <summary>
        /// When true, a UserCancel from any step ends the run at once. When false, the later steps
        /// receive the cancel and decide for themselves.
        /// </summary>
        private readonly bool mUserCancelAbortsTransaction;

        public ToolCribTransactionCommitProcess(List<ToolDisplay> tools,
                                              List<IToolDisplay> confirmedInProcessTools,
                                              IDisplayManagerInfo info,
                                              int? localLocationId,
                                              WcfEmployee responsibleEmployee,
                                              WcfConfig config,
                                              Func<ConditionInfo> preCommitIsValidHook = null,
                                              Action commitFailedHook = null,
                                              bool skipSignatureStep = false,
                                              bool suppressSummaryScreen = false,
                                              bool userCancelAbortsTransaction = true,
                                              Action<(List<ToolDisplay> issues, List<ToolDisplay> returns)> printReceiptCallback = null)
        {
            mTools = tools;
            mConfirmedInProcessTools = confirmedInProcessTools;
            mInfo = info;
            mConfig = config;
            mLocalLocationId = localLocationId;
            mResponsibleEmployee = responsibleEmployee;

            mPreCommitIsValidHook = preCommitIsValidHook;
            mCommitFailedHook = commitFailedHook;
            mPrintReceiptCallback = printReceiptCallback;
            mSkipSignatureStep = skipSignatureStep;
            mSuppressSummaryScreen = suppressSummaryScreen;
            mUserCancelAbortsTransaction = userCancelAbortsTransaction;

            // The order matters: the signature step comes before the commit step, so the signature
            // is captured before the updater runs and before the final result is built.
            var taskList = new List<Action<OverlayFinishTypes>>()
            {
                ReturnConfirmedTools,

                CheckForUserPrompt,
                CheckForReturnedKitTools,
                CheckForPromptToClearStatusAtReturn,

                SignaturePrompt,

                FinishExecuteCommit
            };

            mTaskQueue = new Queue<Action<OverlayFinishTypes>>(taskList);
        }

        /// <summary>
        /// The starting finish type is handed to the first step. With the default abort setting,
        /// passing UserCancel ends the run before any step runs.
        /// </summary>
        public void Start(Action<CommitProcessResults> callback, OverlayFinishTypes startingFinishType = default(OverlayFinishTypes))
        {
            mFinishedCallback = callback;
            ProcessNextTask(startingFinishType);
        }

        /// <summary>
        /// Acts as the continuation for every step and overlay callback, so each step's finish type
        /// decides what the next step sees.
        /// </summary>
        private void ProcessNextTask(OverlayFinishTypes previousFinishType = default(OverlayFinishTypes))
        {
            // Checked before dequeueing, so none of the remaining steps run after an aborting
            // cancel.
            if (previousFinishType == OverlayFinishTypes.UserCancel && mUserCancelAbortsTransaction)
            {
                Log.Write("User Cancelled - aborting commit");
                mFinishedCallback?.Invoke(new CommitProcessResults() { Result = new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ToolCribTransactionCommitProcess_LN1420) });
                return;
            }

            if (mTaskQueue.Count > 0)
            {
                Action<OverlayFinishTypes> nextTask = mTaskQueue.Dequeue();

                // Each step runs as a background task. A failure is logged and reported to the
                // finished callback as the result, and no later step runs.
                ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.ToolCribTransactionCommitProcess_LN1420,
                                                             e => TaskErrorHandlerCallback(previousFinishType, e),
                                                             () => nextTask(previousFinishType));
            }
            // final task complete - call back the finished action
            else
            {
                // Reached only after the last step. FinishExecuteCommit always passes Continue, so
                // after a commit the result code depends on whether Continue counts as cancelled.
                mFinishedCallback?.Invoke(new CommitProcessResults()
                {
                    Result = new ConditionInfo(previousFinishType.IsCancelled() ? ConditionCodes.ProcessCancelled : ConditionCodes.Success,
                                               ConditionLocations.ToolCribTransactionCommitProcess_LN1420),
                    SignatureString = mSignatureString,
                    UpdateList = mUpdates,
                    UpdaterLogInfo = mUpdaterLogInfo
                });
            }
        }

        /// <summary>
        /// An error result carries the signature captured so far, but no update list or updater
        /// log.
        /// </summary>
        private void TaskErrorHandlerCallback(OverlayFinishTypes previousFinishType, ConditionInfo error)
        {
            Log.Write(error);
            mFinishedCallback?.Invoke(new CommitProcessResults() { Result = error, SignatureString = mSignatureString });
        }

        /// <summary>
        /// The overlay works on both tool lists and calls ProcessNextTask with its own finish type
        /// when it closes.
        /// </summary>
        private void ReturnConfirmedTools(OverlayFinishTypes previousFinishType)
        {
            if (previousFinishType.IsCancelled())
            {
                ProcessNextTask(previousFinishType);
                return;
            }

            ReturnConfirmedToolsVM.Launch(mInfo,
                                          mInfo.EventInfo.DeviceLocationId,
                                          mConfirmedInProcessTools,
                                          mTools,
                                          ProcessNextTask);
        }

        #region Prompts
        /// <summary>
        /// Handles one tool per pass and passes itself as the prompt callback, so the pending list
        /// is rebuilt after each prompt. The loop ends only when no tool reports a pending prompt.
        /// </summary>
        private void CheckForUserPrompt(OverlayFinishTypes previousFinishType)
        {
            // Only UserCancel is checked here. Other cancelled finish types still get verification
            // and inspection prompts, and only skip the complete-process prompts further down.
            if (previousFinishType == OverlayFinishTypes.UserCancel)
            {
                ProcessNextTask(previousFinishType);
                return;
            }

            // Collects three kinds of pending prompt: a verification for a tool that is issued or
            // not in a kit, a complete-process prompt, or an inspection on a parent tool. Ordering
            // by Id makes the choice repeatable.
            var toolsWithPromptsPending = mTools
                                          .Where(t => (t.IsVerificationPromptPending() && (t.IsIssued || !t.IsInKit)) ||
                                                       t.IsCompleteProcessPromptPending ||
                                                       (t as ToolParentDisplay)?.IsInspectionPromptPending == true)
                                          .OrderBy(t => t.Id)
                                          .ToList();

            if (toolsWithPromptsPending.Count == 0)
            {
                ProcessNextTask(previousFinishType);
                return;
            }

            // Verification and inspection prompts come before complete-process prompts. For
            // example, if tool 3 has only a complete-process prompt and tool 7 has an inspection
            // prompt, tool 7 is handled first, and tool 3 waits until no tool has a verification
            // or inspection prompt left.
            ToolDisplay topPriorityTool = toolsWithPromptsPending
                                          .FirstOrDefault(t => (t.IsVerificationPromptPending() && (t.IsIssued || !t.IsInKit)) ||
                                                               (t as ToolParentDisplay)?.IsInspectionPromptPending == true);

            if (topPriorityTool != null)
            {
                // When a tool has both a verification and an inspection pending, the verification
                // runs first. The inspection is picked up on a later pass.
                if (topPriorityTool.IsVerificationPromptPending() && (topPriorityTool.IsIssued || !topPriorityTool.IsInKit))
                    topPriorityTool.LaunchSessionEndVerification_ToolCrib(mInfo, CheckForUserPrompt, previousFinishType);
                else
                {
                    if (topPriorityTool is ToolParentDisplay parent && parent.IsInspectionPromptPending)
                        parent.InspectionRequest(CheckForUserPrompt, previousFinishType);
                    else
                    {
                        Log.Write(Log.Type.Warning, $"TopPriorityTool was not null but not handled by any prompt:\n{topPriorityTool.LogInfo()}");
                        ProcessNextTask(previousFinishType);
                    }
                }
            }
            else if (previousFinishType.IsCancelled())
            {
                ProcessNextTask(previousFinishType);
            }
            else
            {
                // Every tool with a complete-process prompt is shown in one overlay, which calls
                // back into this method.
                var completeProcessList = toolsWithPromptsPending.Where(t => t.IsCompleteProcessPromptPending).ToList();

                if (completeProcessList.Count > 0)
                {
                    new CompleteProcessesVM(mInfo,
                                            completeProcessList,
                                            CheckForUserPrompt).Launch();
                }
                else
                    ProcessNextTask(previousFinishType);
            }
        }

        /// <summary>
        /// Prompts for returned child tools that belong to a parent, so the user can deal with them
        /// before the commit.
        /// </summary>
        private void CheckForReturnedKitTools(OverlayFinishTypes previousFinishType)
        {
            if (previousFinishType.IsCancelled())
            {
                ProcessNextTask(previousFinishType);
                return;
            }

            // A tool qualifies only if it has a positive return quantity, has a parent tool id,
            // and its master tool's issue behaviour is durable.
            var toolsReturningToParent = mTools.Where(t => t.QuantityToReturn > 0M && t.ToolInfo.ParentToolID.HasValue && t.MasterTool.IssueBehavior.IsDurable())
                                               .ToList();


            if (toolsReturningToParent.Count() > 0)
            {
                // Plays the child-tool sound before the overlay opens.
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ChildToolDetected));

                new ChildReturnOverlayVM(mInfo,
                                         toolsReturningToParent,
                                         ProcessNextTask).Launch();
            }
            else
                ProcessNextTask(previousFinishType);
        }

        /// <summary>
        /// Offers to clear statuses that are flagged to be cleared when the tool comes back.
        /// </summary>
        private void CheckForPromptToClearStatusAtReturn(OverlayFinishTypes previousFinishType)
        {
            if (previousFinishType.IsCancelled())
            {
                ProcessNextTask(previousFinishType);
                return;
            }


            // Selects tools being returned that have at least one active status whose type asks
            // for a clear prompt at return.
            var returnedList = mTools.Where(t => t.QuantityToReturn > 0m && t.ToolStatusesCollection.Any(ts => ts.IsActive && ts.StatusType.ReturnClearPrompt)).ToList();

            if (returnedList.Count > 0)
            {
                // Reads the current employee's combined permissions for the device location. The
                // connection is disposed before the overlay opens.
                bool[] permissions;
                using (var cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    cn.Open();
                    permissions = new Database.Update.ProfileDb(cn, useIdentityPK: false).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, mInfo.EventInfo.DeviceLocationId);
                }

                var promptList = ClearStatusAtReturnPromptVM.BuildStatusClearPromptListFromReturnedTools(returnedList, permissions);

                // The overlay opens only if the user may clear at least one of the listed
                // statuses. Otherwise the step passes on quietly.
                if (promptList.Any(p => p.HasPermissionToClear))
                {
                    Log.Write($"Prompting user to clear flagged statuses at tool return");

                    new ClearStatusAtReturnPromptVM(mInfo,
                                                    promptList,
                                                    ProcessNextTask).Launch();
                    return;
                }
            }

            ProcessNextTask(previousFinishType);
        }

        #endregion Prompts

        /// <summary>
        /// Captures a signature only when the configuration requires one and at least one tool is
        /// changed.
        /// </summary>
        private void SignaturePrompt(OverlayFinishTypes previousFinishType)
        {
            // A cancel or the skip flag passes straight on, leaving mSignatureString null.
            if (previousFinishType.IsCancelled() || mSkipSignatureStep)
            {
                ProcessNextTask(previousFinishType);
                return;
            }

            // if no changes, bypass the signature pad

            if (mConfig.RequireEmployeeSignature && mTools.Any(t => t.IsChanged))
            {
                // If the pad connection check fails, the process ends at this step with an
                // error result and nothing is committed.
                if (TopazSignaturePadHelper.CheckConnection(mInfo, mConfig))
                    new SignaturePadVM(mInfo,
                                       (finishType, sigString) =>
                                       {
                                           // Stored before moving on, so the final result and any
                                           // later error result both carry the signature.
                                           mSignatureString = sigString;
                                           ProcessNextTask(finishType);
                                       }).Launch();
                else
                    mFinishedCallback?.Invoke(new CommitProcessResults() { Result = new ConditionInfo(ConditionCodes.Error, ConditionLocations.ToolCribTransactionCommitProcess_LN1420) });
            }
            else
            {
                ProcessNextTask(previousFinishType);
            }
        }

        /// <summary>
        /// Runs the commit inside a please-wait overlay. If that overlay is cancelled,
        /// CommitFailedHandler ends the run with an error. The finish type passed in is not checked
        /// here.
        /// </summary>
        private void FinishExecuteCommit(OverlayFinishTypes previousFinishType)
        {
            new PleaseWaitVM(() =>
            {
                // The hook runs after all prompts and the signature, just before any update is
                // built.
                var preCommitCheck = mPreCommitIsValidHook?.Invoke();
                if (preCommitCheck != null && preCommitCheck.Condition != ConditionCodes.Success)
                {
                    // A failed check ends the run with the hook's result. No update is built, the
                    // updater never runs, and the signature is set to null.
                    mFinishedCallback?.Invoke(new CommitProcessResults()
                    {
                        Result = preCommitCheck,
                        SignatureString = null
                    });

                    return;
                }

                // DateTime.UtcNow is read again for each changed tool inside Select, so the
                // updates do not share one exact timestamp.
                mUpdates = mTools.Where(t => t.IsChanged)
                                 .Select(t => t.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee))
                                 .ToList();

                Action printReceiptAction = null;

                if (mPrintReceiptCallback != null)
                {
                    // Changes to issued tools are captured now, before the updater runs. Splitting
                    // them into issues and returns by IsIssued is deferred until the receipt
                    // action is invoked.
                    var issueChanges = mTools.Where(t => t.IssuedToolIsChanged).ToList();
                    printReceiptAction = () 
                        => mPrintReceiptCallback.Invoke((issues: issueChanges.Where(t => t.IsIssued).ToList(), 
                                                         returns: issueChanges.Where(t => !t.IsIssued).ToList()));
                }

                // Sends the updates and keeps the returned log info for the final result.
                mUpdaterLogInfo = ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, mUpdates, mInfo.EventInfo.DeviceLocationId, mLocalLocationId);

                // Both branches end with Continue, either at once or when the session summary
                // closes.
                if (mSuppressSummaryScreen)
                {
                    ProcessNextTask(OverlayFinishTypes.Continue);
                }
                else
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.SessionSummary,
                                                                                           string.Format(EnumStrings.SoundFiles_SessionSummary, $"{mResponsibleEmployee.FirstName} {mResponsibleEmployee.LastName}")));

                    // The summary times out after 5 seconds and then continues. Receipt printing
                    // is offered only when a print callback was supplied.
                    SessionSummaryFactory.CreateToolIssueSessionSummaryVM(mUpdates,
                                                                          mInfo,
                                                                          mConfirmedInProcessTools,
                                                                          timeoutSeconds: 5,
                                                                          callback: () => ProcessNextTask(OverlayFinishTypes.Continue),
                                                                          printReceiptCallback: printReceiptAction)
                                         .Launch();
                }
            }, GUIStrings.PleaseWait, mInfo, ConditionLocations.ToolCribTransactionCommitProcess_LN1421,
            cancelCallback: CommitFailedHandler).Launch();
        }

        /// <summary>
        /// Virtual so subclasses can change failure handling. The hook runs before the finished
        /// callback, and the error result carries the signature but no updates.
        /// </summary>
        protected virtual void CommitFailedHandler()
        {
            mCommitFailedHook?.Invoke();

            mFinishedCallback?.Invoke(new CommitProcessResults() 
            { 
                Result = new ConditionInfo(ConditionCodes.Error, ConditionLocations.ToolCribTransactionCommitProcess_LN1422), 
                SignatureString = mSignatureString 
            });
        }
    }



    /// <summary>
    /// Verification helpers for tools in the crib, used by the commit's prompt step and by
    /// on-demand verification.
    /// </summary>
    public static class ToolVerificationExtensions_ToolCrib
    {
        /// <summary>
        /// A tool is pending when it is a candidate for issue verification and that verification
        /// has not been received, or a candidate for return verification and that one has not been
        /// received.
        /// </summary>
        public static bool IsVerificationPromptPending(this ToolDisplay tool)
        {
            return (tool.IsVerificationBeingIssuedCandidate() &&
                    !tool.VerificationInfo.HasFlag(VerificationStatusInfo.AlreadyIssuedVerificationReceived))
                   ||
                   (tool.IsVerificationBeingReturnedCandidate() &&
                    !tool.VerificationInfo.HasFlag(VerificationStatusInfo.AlreadyReturnedVerificationReceived));
        }

        /// <summary>
        /// Covers more cases than the session-end check: it also includes tools whose earlier issue
        /// or return verification was declined for this employee.
        /// </summary>
        public static IEnumerable<ToolDisplay> OnDemandVerificationCandidates_ToolCrib(this IEnumerable<ToolDisplay> tools, int? employeeId)
        {
            return tools.Where(t => t.IsVerificationBeingIssuedCandidate() ||
                                    t.IsVerificationBeingReturnedCandidate() ||
                                    t.IsVerificationPreviouslyDeclinedIssueCandidate(employeeId) ||
                                    t.IsVerificationPreviouslyDeclinedReturnCandidate(employeeId));
        }

        /// <summary>
        /// Requests all four verification types for the candidates. The caller's callback ignores
        /// the manager's finish type.
        /// </summary>
        public static void LaunchOnDemandVerification_ToolCrib(this IEnumerable<ToolDisplay> tools,
                                                               IDisplayManagerInfo info,
                                                               int? employeeId,
                                                               Action callback,
                                                               OverlayFinishTypes previousFinishType = default(OverlayFinishTypes),
                                                               bool processPreviouslyDeclinedWithoutPrompt = false)
        {
            var verificationRequests = tools.OnDemandVerificationCandidates_ToolCrib(employeeId)
                                            .GetVerificationRequests(new List<VerificationType>() { VerificationType.BeingIssued,
                                                                                                    VerificationType.BeingReturned,
                                                                                                    VerificationType.PreviouslyDeclined_Issue,
                                                                                                    VerificationType.PreviouslyDeclined_Return },
                                                                     employeeId);

            new ToolVerificationManager(info,
                                        verificationRequests,
                                        vm => vm.Launch(),
                                        null,
                                        null,
                                        callback: _ => callback(),
                                        previousFinishType: previousFinishType,
                                        processPreviouslyDeclinedWithoutPrompt: processPreviouslyDeclinedWithoutPrompt);
        }

        /// <summary>
        /// Builds at most two requests for one tool, one per candidate type. The callback receives
        /// the manager's finish type, which lets CheckForUserPrompt loop.
        /// </summary>
        public static void LaunchSessionEndVerification_ToolCrib(this ToolDisplay tool,
                                                                 IDisplayManagerInfo info,
                                                                 Action<OverlayFinishTypes> callback,
                                                                 OverlayFinishTypes previousFinishType)
        {
            var verificationRequests = new List<VerificationRequest>();

            if(tool.IsVerificationBeingIssuedCandidate())
                verificationRequests.Add(new VerificationRequest(tool, VerificationType.BeingIssued));

            if (tool.IsVerificationBeingReturnedCandidate())
                verificationRequests.Add(new VerificationRequest(tool, VerificationType.BeingReturned));

            new ToolVerificationManager(info,
                                        verificationRequests,
                                        vm => vm.Launch(),
                                        null,
                                        null,
                                        callback: callback,
                                        previousFinishType: previousFinishType);
        }
    }
}
