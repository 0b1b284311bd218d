/*
 * Runs locker tool verifications. ProcessDetectionResults first asks about returned tools that
 * still need return verification, then runs issue verifications, and queues the tool updates that
 * result. Finalize merges those queued status changes and event logs into the caller's updates,
 * matched by Id, and clears the verified-tool and pending-return state. OnDemandToolsVerification
 * runs preverify-return, location and usage checks and records preverified tools, so a later
 * detection skips them. Every overlay is shown through a LockerOverlayEventWrapper built with the
 * hardware's door status interface.
 */
namespace ToolControlDevice.Hardware.Locker
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Database;
    using Database.DisplayClasses;
    using GuiShared;
    using static GuiShared.Events;
    using GuiShared.ViewModels;
    using ToolControlDevice.Hardware.Locker.UserControls;
    using ToolControlGUI;
    using ToolControlGUI.Tools;
    using ToolControlGUI.Tools.DisplayClasses;
    using ToolControlGUI.Tools.Verifications;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public class ToolVerificationManager_Locker
    {
        private readonly IDeviceInfo mInfo;
        private readonly ToolDisplayGetter mToolDisplayGetter;
        private readonly Action<AbstractOverlayBaseVM> mOverlayEventWrapper;
        /// <summary>
        /// Ids of returned tools, not issued to the current employee, that the user agreed to
        /// verify. The list is replaced when the user answers yes and shrinks as preverifications
        /// pass, and after either change it is published. Finalize clears it.
        /// </summary>
        private List<int> mPendingReturnsForOtherUsersRequiringVerification = new List<int>();
        /// <summary>
        /// Pairs of tool id and verification id already completed. A tool is skipped by later
        /// detection only while its stored id equals its master's current IssueVerify or
        /// ReturnVerify value.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> mAlreadyVerifiedTools = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Updates built from verification outcomes, waiting for Finalize to merge them. The list
        /// is emptied only at the start of each ProcessDetectionResults.
        /// </summary>
        private readonly List<WcfToolChangeUpdate> mPendingToolChangeUpdates = new List<WcfToolChangeUpdate>();

        public ToolVerificationManager_Locker(IDeviceInfo info, LockerHardware hardware)
        {
            this.mInfo = info;
            this.mToolDisplayGetter = new ToolDisplayGetter(null, null);
            // The hardware is captured rather than its door status interface, so HardwareLayer is
            // read each time an overlay is shown, not at construction.
            this.mOverlayEventWrapper = (overlay) =>
            {
                new LockerOverlayEventWrapper(overlay, this.mInfo, hardware.HardwareLayer.DoorStatusInterface, null, true, true, true);
            };
        }

        public void ProcessDetectionResults(ToolProcessor.ToolProcessorResults results, Action reopenCallback, Action handledCallback)
        {
            // Returned tools are handled before issued tools. Issue verification starts only from
            // the handled continuation, so if the user chooses to verify returns, reopenCallback
            // runs and this call never reaches issue verification.
            mPendingToolChangeUpdates.Clear();
            HandleReturnedTools(results.ToolsToReturn.Select(t => t.ID), reopenCallback, () =>
            {
                VerifyIssuedTools(results.ToolsToIssue.Select(t => t.ID), handledCallback);
            });
        }

        private void VerifyIssuedTools(IEnumerable<int> issuedToolIds, Action callback)
        {
            // Keeps tools whose issue verification id is not already recorded, then mutates each
            // survivor with VerificationUpdate_ToolIssued before the candidate check. ToList
            // forces this to run once, here. Example: a stored pair (5, 12) skips tool 5 only
            // while its master's IssueVerify is 12.
            var toolsNeedingIssueVerification = this.mToolDisplayGetter.FilterByPrimaryKeys(this.mInfo.DbConnectionString, issuedToolIds)
                .Where(t => !this.mAlreadyVerifiedTools.Any(pv => pv.Key == t.Id && pv.Value == t.MasterTool.IssueVerify)) // not already verified
                .Select(t => { t.VerificationUpdate_ToolIssued(); return t; }) // simulate properties being updated by wcf update for member check
                .Where(t => t.IsVerificationBeingIssuedCandidate()) // any additional member checks with the updated tool wcf data
                .Select(t => new VerificationRequest(t, VerificationType.BeingIssued))
                .ToList();

            var verificationManager = new ToolVerificationManager(this.mInfo, toolsNeedingIssueVerification, mOverlayEventWrapper, 
                // An additional verification has been requested for a tool.
                (tool) =>
                {
                    mOverlayEventWrapper(new CommitToolOverlayVM(this.mInfo, this.mInfo.CurrentEmployee, tool.Id, true, true, null));
                }, 
                // A verification has been completed for a tool, edit the wcf in preparation for the storm update.
                (request, result) =>
                {
                    // A result without a verification id changes nothing. Otherwise the tool is
                    // queued for the pending update whether it passed or not, but only a true
                    // result is recorded as verified.
                    if (request.VerificationId != null)
                    {
                        if (result == true)
                        {
                            this.mAlreadyVerifiedTools.Add(new KeyValuePair<int, int>(request.ToolId, (int)request.VerificationId));
                            request.Tool.VerificationCompleted(request.VerificationId);
                        }

                        AddToolToPendingUpdateList(request.Tool);
                    }
                },
                // Once all verifications are completed, hand back flow.
                (_) =>
                {
                    callback();
                });
        }

        private void HandleReturnedTools(IEnumerable<int> returnedToolIds, Action reopenCallback, Action handledCallback)
        {
            // Same filtering as for issued tools, checked against ReturnVerify and mutated with
            // VerificationUpdate_ToolReturned before the return candidate check.
            var needsReturnVerification = this.mToolDisplayGetter.FilterByPrimaryKeys(this.mInfo.DbConnectionString, returnedToolIds)
                .Where(t => !this.mAlreadyVerifiedTools.Any(pv => pv.Key == t.Id && pv.Value == t.MasterTool.ReturnVerify)) // not already verified
                .Select(t => { t.VerificationUpdate_ToolReturned(); return t; }) // simulate properties being updated by wcf update for member check
                .Where(t => t.IsVerificationBeingReturnedCandidate()) // any additional member checks with the updated tool wcf data
                .ToList();

            // With no tool needing return verification, no dialog is shown and the flow goes
            // straight to handledCallback.
            if (needsReturnVerification.Count > 0)
            {
                this.mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(default(SoundFiles), null, default(SoundInfo.PlayOptions)));
                this.mOverlayEventWrapper(new DialogOverlayVM(
                    GUIStrings.ReturnedUnverifiedTools,
                    this.mInfo,
                    this.mInfo.ErrorHandlerFactory.Get<bool>((ans) =>
                    {
                        if (ans)
                        {
                            // On yes, only tools not issued to the current employee are kept as
                            // other users' pending returns and published. Control then goes to
                            // reopenCallback instead of the handled continuation.
                            this.mPendingReturnsForOtherUsersRequiringVerification = needsReturnVerification.Where(t => !t.IsIssuedForEmployee(this.mInfo.CurrentEmployee.Id)).Select(t => t.Id).ToList();
                            this.mInfo.EventManager.GetEvent<Events.ReturnVerificationNeededForOtherUsersToolsEvent>().Publish(this.mPendingReturnsForOtherUsersRequiringVerification);
                            reopenCallback();
                        }
                        else
                        {
                            // On no, each tool gets a declined event log and is queued for the
                            // pending update before the flow continues.
                            needsReturnVerification.ForEach(t => t.AddToolReturnVerificationDeclinedEventLog(this.mInfo.EventInfo));
                            this.AddToolsToPendingUpdateList(needsReturnVerification);
                            handledCallback?.Invoke();
                        }
                    }, ConditionLocations.Overlay),
                    10,
                    false,
                    28));
            }
            else
            {
                handledCallback?.Invoke();
            }
        }

        private void UpdateTool(ToolDisplay tool)
        {
            // Applies the tool's update at once instead of queuing it, passing both the tool's own
            // location and this device's location to the updater factory.
            ToolChangeUpdaterFactory.ExecuteUpdater(this.mInfo, tool.WcfUpdate(DateTime.UtcNow, this.mInfo.CurrentEmployee), tool.ToolInfo.DeviceLocationID, this.mInfo.DeviceLocation.Id);
        }

        private void AddToolToPendingUpdateList(ToolDisplay tool)
        {
            AddToolsToPendingUpdateList(new List<ToolDisplay>() { tool });
        }

        private void AddToolsToPendingUpdateList(IEnumerable<ToolDisplay> tools)
        {
            // Keeps only updates that carry at least one event log or status change. A null
            // ToolStatusChanges fails its test, so such an update is kept only for its event logs.
            this.mPendingToolChangeUpdates.AddRange(tools.Select(t => t.WcfUpdate(DateTime.UtcNow, this.mInfo.CurrentEmployee)).Where(t => t.IncludedEventLogs.Count() > 0 || t.ToolStatusChanges?.Count() > 0));
        }

        /// <summary>
        /// For each caller update, the first pending update with the same Id has its status changes
        /// and event logs appended after the caller's own. Pending updates with no matching Id are
        /// dropped rather than added. The pending update list itself stays until the next
        /// ProcessDetectionResults.
        /// </summary>
        public void Finalize(List<WcfToolChangeUpdate> updates)
        {
            updates.ForEach(u =>
            {
                var update = this.mPendingToolChangeUpdates.FirstOrDefault(pu => pu.Id == u.Id);
                if (update != null)
                {
                    u.ToolStatusChanges = u.ToolStatusChanges.Concat(update.ToolStatusChanges).ToArray();
                    u.IncludedEventLogs = u.IncludedEventLogs.Concat(update.IncludedEventLogs).ToArray();
                }
            });
            this.mAlreadyVerifiedTools.Clear();
            this.mPendingReturnsForOtherUsersRequiringVerification.Clear();
        }

        public void OnDemandToolsVerification(IEnumerable<int> toolIds, int? empId, Action<List<VerificationRequest>> resultsCallback)
        {
            var tools = this.mToolDisplayGetter.FilterByPrimaryKeys(this.mInfo.DbConnectionString, toolIds).ToList();
            // Tools are loaded once. Requests come from the preverify-return, location and usage
            // checks, plus a preverify-return request for every loaded tool listed as another
            // user's pending return.
            var requests = tools.GetVerificationRequests(new List<VerificationType> { VerificationType.Preverify_Return, VerificationType.Location, VerificationType.Usage }, empId);
            requests.AddRange(tools.Where(c => this.mPendingReturnsForOtherUsersRequiringVerification?.Contains(c.Id) ?? false).Select(c => new VerificationRequest(c, VerificationType.Preverify_Return)));
            new ToolVerificationManager(
                this.mInfo,
                requests,
                this.mOverlayEventWrapper,
                // An additional verification has been requested for a tool.
                (tool) =>
                {
                    this.mOverlayEventWrapper(new CommitToolOverlayVM(this.mInfo, this.mInfo.CurrentEmployee, tool.Id, true, true, null));
                },
                // A verification has been completed for a tool, edit the wcf in preparation for the storm update.
                (request, result) =>
                {
                    // Only passed verifications act here. A preverify with an id is recorded, so
                    // detection later skips the tool, and its extra event logs are saved
                    // immediately. Location and usage results are applied at once. Issue and
                    // return types throw.
                    if (request.Verified == true)
                    {
                        switch (request.RequestType)
                        {
                            case VerificationType.Preverify_Return:
                                if (request.VerificationId != null)
                                {
                                    this.mAlreadyVerifiedTools.Add(new KeyValuePair<int, int>(request.ToolId, (int)request.VerificationId));
                                    this.mInfo.SaveEventLogsToDatabase(request.Tool.GetExtraEventLogs());
                                }
                                break;
                            case VerificationType.Location:
                            case VerificationType.Usage:
                                this.UpdateTool(request.Tool);
                                break;
                            case VerificationType.BeingIssued:
                            case VerificationType.BeingReturned:
                                throw new NotSupportedException(request.RequestType.ToString());
                            default:
                                throw new NotImplementedException(request.RequestType.ToString());
                        }
                    }
                },
                // Once all verifications are completed, hand back flow.
                (_) =>
                {
                    // Each passed preverify removes its tool from other users' pending returns,
                    // the reduced list is republished, and the full request list goes to
                    // resultsCallback. Example: pending [3, 7] with tool 7 preverified becomes
                    // [3].
                    var preverifies = requests.Where(r => r.RequestType == VerificationType.Preverify_Return && r.Verified == true).Select(r => r.ToolId);
                    this.mPendingReturnsForOtherUsersRequiringVerification.RemoveAll(tId => preverifies.Contains(tId));
                    this.mInfo.EventManager.GetEvent<Events.ReturnVerificationNeededForOtherUsersToolsEvent>().Publish(this.mPendingReturnsForOtherUsersRequiringVerification);
                    resultsCallback?.Invoke(requests);
                });
        }
    }
}
