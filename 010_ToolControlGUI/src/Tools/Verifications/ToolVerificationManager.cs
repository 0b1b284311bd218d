/*
 * Runs a batch of tool verification requests one at a time, asking the user through overlays and
 * recording each answer. The constructor copies the request list, fills in missing tools and
 * builds a queue that puts previously declined requests last, then starts ProcessNext on a
 * background task. ProcessNext looks at the head of the queue and either settles it at once or
 * shows an overlay or prompt whose answer leads back to ProcessNext. HandleResult removes the
 * queue head, so callers must pass the request they just peeked. When the queue empties or a
 * cancel arrives, the callback receives the final finish type.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Common;

using Database;

using GuiShared;
using GuiShared.ViewModels;

using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Tools.DisplayClasses;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Verifications
{
    public class ToolVerificationManager
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;
        private readonly List<VerificationRequest> mRequestList;
        private readonly Queue<VerificationRequest> mRequestQueue;
        private readonly Action<AbstractOverlayBaseVM> mOverlayRequester;
        private readonly Action<ToolDisplay> mStatusOverlayRequester;
        private readonly Action<VerificationRequest, Boolean?> mVerificationResultHandler;
        private readonly Action<OverlayFinishTypes> mCallback;
        private readonly Boolean mSupportsPreVerifyOfReturn;
        private Boolean mProcessPreviouslyDeclined;

        #endregion
        #region Constructor

        public ToolVerificationManager(IDisplayManagerInfo info, List<VerificationRequest> requests, Action<AbstractOverlayBaseVM> overlayRequester, Action<ToolDisplay> statusOverlayRequester, Action<VerificationRequest, Boolean?> verificationResultHandler, Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType = OverlayFinishTypes.Continue, Boolean processPreviouslyDeclinedWithoutPrompt = false)
        {
            mInfo = info;
            // Kept as a separate copy so WasPreviouslyHandled and the result sharing in
            // HandleResult can still see every request after the queue has been drained.
            mRequestList = requests.ToList();
            mOverlayRequester = overlayRequester;
            mStatusOverlayRequester = statusOverlayRequester;
            mVerificationResultHandler = verificationResultHandler;
            mCallback = callback;
            // Verifying a return before it happens is only offered outside the Toolbot GUI; this
            // flag is passed to each IsReturnVerification check.
            mSupportsPreVerifyOfReturn = mInfo.GuiType != GuiTypes.Toolbot;
            mProcessPreviouslyDeclined = processPreviouslyDeclinedWithoutPrompt;

            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();

                ToolDisplayGetter toolDisplayGetter = new ToolDisplayGetter(conn, info.UserDefinedFieldCache);
                // OrderBy on a Boolean puts false first, so requests not previously declined come
                // before declined ones, each group sorted by ToolId; for example, a declined
                // request for tool 3 follows undeclined requests for tools 5 and 9.
                mRequestQueue = new Queue<VerificationRequest>(requests.Select(r =>
                {
                    if (r.Tool == null)
                    {
                        // A request without a tool reuses the ToolDisplay already loaded on
                        // another request with the same ToolId, so both share one object; only
                        // when none has it is the tool read from the database.
                        r.LoadTool(requests.Select(r2 => r2.Tool).FirstOrDefault(t => t?.Id == r.ToolId) ?? toolDisplayGetter.GetByPrimaryKey(r.ToolId));
                    }
                    return r;
                }).OrderBy(r => r.RequestType.IsPreviouslyDeclined()).ThenBy(r => r.ToolId));
            }

            // Processing starts off the calling thread with the finish type of an earlier overlay,
            // so a cancel passed in here drains the whole queue at once.
            Common.BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => { ProcessNext(previousFinishType); });
        }

        #endregion
        #region Helper Methods

        private void ProcessNext(OverlayFinishTypes lastResult = OverlayFinishTypes.Continue)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                if (lastResult.IsCancelled())
                {
                    // A user cancel (escape) records every remaining request as declined (false);
                    // any other cancel leaves them unanswered (null).
                    Boolean isIssueVerification = lastResult == OverlayFinishTypes.UserCancel;
                    // Each pass ends in HandleResult, which dequeues the peeked request, so this
                    // loop ends once the queue is empty.
                    while (mRequestQueue.Count > 0)
                    {
                        VerificationRequest pendingRequest = mRequestQueue.Peek();
                        if (pendingRequest.IsIssueVerification())
                        {
                            pendingRequest.Tool.AddToolIssueVerificationDeclinedEventLog(mInfo.EventInfo);
                        }
                        if (pendingRequest.IsReturnVerification(mInfo.CurrentEmployee?.Id, mSupportsPreVerifyOfReturn))
                        {
                            pendingRequest.Tool.AddToolReturnVerificationDeclinedEventLog(mInfo.EventInfo);
                        }
                        HandleResult(pendingRequest, isIssueVerification ? false : (Boolean?)null, true);
                    }
                    mCallback?.Invoke(lastResult);
                    return;
                }

                // Reached both for an empty request list and at the normal end of a run.
                if (mRequestQueue.Count == 0)
                {
                    mCallback?.Invoke(OverlayFinishTypes.Continue);
                    return;
                }

                VerificationRequest request = mRequestQueue.Peek();
                Int32? verificationId = request.VerificationId;
                if (verificationId == null)
                {
                    // A request with no verification to perform counts as passed without asking
                    // the user.
                    HandleResult(request, true, true);
                    ProcessNext();
                    return;
                }

                // Reuses the answer already given for an earlier request so the user is not asked
                // the same thing twice.
                if (request.WasPreviouslyHandled(mRequestList, out Boolean? previousResult))
                {
                    HandleResult(request, previousResult, true);
                    ProcessNext();
                    return;
                }

                // Previously declined requests sit at the end of the queue, so this prompt appears
                // only after the others are done; yes stops it returning for the rest of the
                // batch, no hard-cancels everything left.
                if (!mProcessPreviouslyDeclined && request.RequestType.IsPreviouslyDeclined())
                {
                    mOverlayRequester(new DialogOverlayVM(GUIStrings.VerificationsPreviouslyDeclinedPrompt, mInfo, ans =>
                    {
                        mProcessPreviouslyDeclined = ans;
                        if (ans)
                        {
                            ProcessNext();
                        }
                        else
                        {
                            ProcessNext(OverlayFinishTypes.HardCancel);
                        }
                    }));
                    return;
                }

                // The overlay callback settles this request and continues with its finish type, so
                // a cancel inside the overlay drains the rest of the queue.
                mOverlayRequester(new VerificationOverlayVM(mInfo, request.Tool, verificationId.Value, request.IsIssueVerification(), request.IsReturnVerification(mInfo.CurrentEmployee?.Id, mSupportsPreVerifyOfReturn), result =>
                {
                    Boolean? triStateResult = result.ToTriStateResponse();
                    if (result == OverlayFinishTypes.UserCancel) //If they escape, it can't go back to the doom loop, so it should be declined, which is the default state.
                    {
                        triStateResult = false;
                    }
                    HandleResult(request, triStateResult, true);
                    ProcessNext(result);
                }, () =>
                {
                    // A status requester supplied to the constructor takes precedence over the
                    // tool's own status overlay action.
                    if (mStatusOverlayRequester != null)
                    {
                        mStatusOverlayRequester?.Invoke(request.Tool);
                    }
                    else
                    {
                        request.Tool.StatusOverlayRequest?.Invoke();
                    }
                }));


            }, ConditionLocations.ToolVerificationManager_ProcessNext);
        }

        private void HandleResult(VerificationRequest request, Boolean? result, Boolean updateToolWithResult)
        {
            // Removes the queue head, which every caller has just peeked and passed in as request.
            mRequestQueue.Dequeue();
            if (updateToolWithResult)
            {
                request.UpdateToolWithResult(result, mInfo.CurrentEmployee);
                if (result.HasValue)
                {
                    // Copies a definite answer to the other ToolDisplay objects loaded for the
                    // same ToolId; a null answer is not spread to them.
                    foreach (ToolDisplay tool in mRequestList.Where(r => r.Tool != request.Tool && r.ToolId == request.ToolId).Select(r => r.Tool))
                    {
                        tool.UpdateVerificationAfterResponse(result, mInfo.CurrentEmployee, request.VerificationId);
                    }
                }
            }
            // The handler is told about every settled request, including auto-passed and cancelled
            // ones.
            mVerificationResultHandler?.Invoke(request, result);
        }

        #endregion
    }
}
