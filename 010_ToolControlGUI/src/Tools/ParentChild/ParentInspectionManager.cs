/*
 * Coordinates checking a kit (a parent tool) and its children when the kit is issued or returned.
 * The constructor reads the kit's parent-child links, generic locations and location config,
 * groups the children by location into a queue, and then either launches a selector overlay or
 * starts ProcessLocationQueue. Each dequeued location may be shown in a
 * ParentLocationInspectionOverlayVM and is then passed through CheckChildren, which runs
 * verifications and then nested kit inspections before re-entering ProcessLocationQueue. The run
 * moves forward only through callbacks. It ends when the queue is empty or a Decline arrives, and
 * mPostInspectionCallback then receives the last finish type.
 */
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ParentChild
{
    public class ParentInspectionManager
    {
        #region Fields

        private readonly IDisplayManagerInfo mInfo;
        private readonly ToolParentDisplay mTool;
        /// <summary>
        /// True when the kit is being issued rather than returned, as decided once in the
        /// constructor.
        /// </summary>
        private readonly bool mIssuing;
        /// <summary>
        /// Not readonly because the selector callback can switch the run into skip mode after
        /// construction.
        /// </summary>
        private bool mSkipInspections;
        private readonly Action<OverlayFinishTypes> mPostInspectionCallback;
        /// <summary>
        /// Pending locations, each paired with its linked children. A null location stands for the
        /// catch-all group of children whose link has no location.
        /// </summary>
        private readonly Queue<(WcfLocationGeneric locationGeneric, List<ToolInstanceDisplay> children)> mLocationQueue;

        #endregion Fields

        #region Constructors

        public ParentInspectionManager(IDisplayManagerInfo info,
                                        ToolParentDisplay tool,
                                        ObservableCollectionRange<ToolDisplay> tools,
                                        Action<OverlayFinishTypes> postInspectionCallback,
                                        WcfEmployee responsibleEmployee,
                                        OverlayFinishTypes previousFinishType,
                                        bool? issuingOverride = null,
                                        bool skipInspections = false)
        {
            mInfo = info;
            mTool = tool;

            mPostInspectionCallback = postInspectionCallback;
            // Without an override, an issued quantity of 0 is treated as issuing, and any other
            // quantity (for example 1) is treated as a return.
            mIssuing = issuingOverride ?? tool.IssuedTool.IssuedTool.Quantity == 0;
            mSkipInspections = skipInspections;

            List<WcfToolsParentChild> parentChilds;
            List<WcfLocationGeneric> locationGenerics;
            bool requireKitLocationInspection;
            // The connection is only used for these three reads; everything after works on the
            // loaded lists.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                parentChilds = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(tool.Id);
                locationGenerics = new LocationGenericDb(dbConnection, false)
                                            .GetListForToolsParentChildParentId(tool.Id);
                requireKitLocationInspection = new WcfConfigGetter(dbConnection)
                    .GetAppliedConfigForLocationId(tool.HomeLocation.Id).RequireKitLocationInspection;
            }

            //Pull out all the children for this kit, and create instances for them
            var children = tools
                            .Where(t => t.ToolInfo.ParentToolID == tool.Id)
                            .Select(x => new ToolInstanceDisplay(info, x, responsibleEmployee, false))
                            .ToList();

            // Each location gets the children that have a link naming both that child and that
            // location. A child linked to two locations appears in both lists. A kit child with no
            // link at all appears in no list, including the catch-all.
            mLocationQueue = new Queue<(WcfLocationGeneric, List<ToolInstanceDisplay>)>(locationGenerics
                            .Select(lg => (lg, children
                                                .Where(c => parentChilds
                                                                .Any(pc => pc.ChildId == c.Tool.Id && pc.LocationGenericsId == lg.Id)
                                                        ).ToList()))
                            );

            //Now to handle the catch-all portion
            var catchall = children
                            .Where(c => parentChilds
                                            .Any(pc => pc.LocationGenericsId == null && pc.ChildId == c.Tool.Id)
                            )
                            .ToList();
            // The catch-all entry is queued last. It is added when it has children, or when there
            // are no locations at all; in that second case its list may be empty, but the run
            // still has one step to process.
            if (mLocationQueue.Count == 0 || catchall.Count != 0)
            {
                mLocationQueue.Enqueue((null, catchall));
            }

            //Play sound when starting to scan kit (if not re-scanning)
            if (!mIssuing && !previousFinishType.IsCancelled())
                info.EventManager.GetEvent<SoundRequestEvent>()
                    .Publish(new SoundInfo(SoundFiles.ParentKitInspection));

            //Launch the selection screen if we have a multilocation kit that does not require every location to be inspected
            if ((!previousFinishType.IsCancelled()
                && !mIssuing
                && mLocationQueue.Count() > 1
                && !requireKitLocationInspection
                && mSkipInspections == false
            ))
            {
                // mIssuing is always false here because the condition above requires it. The
                // selector's result continues in PostKitInspectionSelectorCallback.
                new KitInspectionSelectorVM(mInfo, mTool, mLocationQueue, PostKitInspectionSelectorCallback, mIssuing).Launch();
            }
            else
            {
                //Otherwise just proceed through the locations
                ProcessLocationQueue(previousFinishType);
            }
        }

        #endregion Constructors

        #region Private method

        /// <summary>
        /// Decline means the user asked to walk the locations one by one. Any other result
        /// checks all remaining children in one pass instead of showing per-location overlays.
        /// </summary>
        private void PostKitInspectionSelectorCallback(OverlayFinishTypes finishType)
        {
            if (finishType == OverlayFinishTypes.Decline)
            {
                // With Decline, ProcessLocationQueue passes Decline straight to
                // mPostInspectionCallback without dequeuing any location.
                ProcessLocationQueue(finishType);
            }
            else
            {
                //If no location selected and we're going by our scan it likely means a tech choose not to inspect, indicate as such. 
                mSkipInspections = !finishType.IsCancelled();
                // All queued children are flattened into one list, so a child queued under two
                // locations appears twice. The queue is not dequeued here, and the chain ends at
                // mPostInspectionCallback rather than at ProcessLocationQueue. The
                // mSkipInspections value just set reaches the nested kit inspections through
                // CheckChildren.
                CheckChildren(finishType, mLocationQueue.SelectMany(x => x.children).ToList(), mPostInspectionCallback);
            }
        }

        /// <summary>
        /// Handles one queue entry per call and is itself the callback of CheckChildren, so the
        /// queue drains through the callback chain rather than a loop. The default UserCancel
        /// applies only when the method is called with no argument.
        /// </summary>
        private void ProcessLocationQueue(OverlayFinishTypes previousFinishType = OverlayFinishTypes.UserCancel)
        {
            // Decline ends the whole run at once, and any remaining locations stay in the queue
            // unprocessed.
            if (previousFinishType == OverlayFinishTypes.Decline)
            {
                //The scan was rejected, return a Scan Id Reject.
                mPostInspectionCallback.Invoke(previousFinishType);
            }
            else if (mLocationQueue.Count == 0)
            {
                // Once the queue is drained, the last step's finish type becomes the run's result.
                mPostInspectionCallback.Invoke(previousFinishType);
            }
            else
            {
                //Dequeue the next location
                var (locationGeneric, children) = mLocationQueue.Dequeue();

                // After a cancel, while issuing, or in skip mode, no location overlay is shown,
                // but the children still go through CheckChildren with the same finish type.
                if (previousFinishType.IsCancelled() || mIssuing || mSkipInspections == true)
                {
                    //Skip inspection when cancel requested (or we are issuing, but not inspecting the checked out instances)
                    CheckChildren(previousFinishType, children, ProcessLocationQueue);
                }
                else
                {
                    // A Decline from the overlay stops the run through ProcessLocationQueue. Any
                    // other result checks this location's children before the next entry is
                    // dequeued.
                    new ParentLocationInspectionOverlayVM(mInfo,
                                                          mTool,
                                                          children,
                                                          locationGeneric,
                                                          (finishType) =>
                                                          {
                                                              if (finishType == OverlayFinishTypes.Decline)
                                                              {
                                                                  ProcessLocationQueue(finishType);
                                                              }
                                                              else
                                                              {
                                                                  CheckChildren(finishType, children, ProcessLocationQueue);
                                                              }
                                                          }
                                                         )
                        .Launch();
                }
            }
        }

        /// <summary>
        /// Selects the children that need verification and hands them, with the callback and finish
        /// type, to ToolVerificationManager. When issuing, a child qualifies if its master tool has
        /// an issue verification and it is either durable with no issued record or has quantity
        /// available. When returning, it needs a return verification and must be either durable
        /// with no issued record or consumable with something to return.
        /// </summary>
        private void CheckForChildVerifications(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback)
        {
            // For example, a consumable being returned with QuantityToReturn 0 is left out even
            // when ReturnVerify is set.
            var verificationsToProcess = mIssuing
                                            ? children
                                                .Where(x =>
                                                        x.Tool.MasterTool.IssueVerify.HasValue
                                                        &&
                                                        (
                                                            (
                                                                x.Tool.MasterTool.IssueBehavior.IsDurable()
                                                                && x.Tool.IssuedTool == null
                                                            )
                                                            || x.Tool.QuantityAvailable > 0
                                                        )
                                                )
                                                .Select(c => new VerificationRequest(c.Tool, VerificationType.BeingIssued))
                                                .ToList()
                                            : children
                                                .Where(x => x.Tool.MasterTool.ReturnVerify.HasValue
                                                            && (
                                                            (x.Tool.MasterTool.IssueBehavior.IsDurable() && x.Tool.IssuedTool == null)
                                                                || (x.Tool.MasterTool.IssueBehavior == IssueBehavior.Consumable && x.Tool.QuantityToReturn > 0)
                                                            )
                                                )
                                                .Select(c => new VerificationRequest(c.Tool, VerificationType.BeingReturned))
                                                .ToList();
            // The manager is constructed even when the list is empty. The callback passed in is
            // what leads on to the inspection step.
            new ToolVerificationManager(mInfo, verificationsToProcess, (vm) => { vm.Launch(); }, null, null, callback, finishType, false);
        }

        /// <summary>
        /// Static, so it can be called without an instance. Each call finds the first child that is
        /// itself a kit, is not issued and has Inspected still null, asks that kit to run its own
        /// inspection, and re-enters with the result. Each re-entry searches from the start of the
        /// list, so it moves past a kit only once that kit's Inspected is no longer null.
        /// </summary>
        public static void CheckForChildInspections(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback, bool? issuing, bool skipInspections)
        {
            // A Decline skips the nested kit search and goes straight to the callback.
            if (finishType != OverlayFinishTypes.Decline)
            {
                var uninspectedChildParent = children
                                                .FirstOrDefault(t => t.Tool is ToolParentDisplay parent
                                                                    && t.Tool.IsIssued == false
                                                                    && parent.Inspected == null
                                                )?.Tool as ToolParentDisplay;

                if (uninspectedChildParent != null)
                {
                    // This call returns here; the callback is then reached only through the
                    // re-entry passed to InspectionRequest.
                    uninspectedChildParent.InspectionRequest(ft => CheckForChildInspections(ft, children, callback, issuing, skipInspections), finishType, issuing, skipInspections);
                    return;
                }
            }
            // The null check lets a caller pass no callback, in which case the chain simply ends.
            callback?.Invoke(finishType);
        }

        private void CheckChildren(OverlayFinishTypes finishType, List<ToolInstanceDisplay> children, Action<OverlayFinishTypes> callback)
        {
            // Verifications run first and nested kit inspections second. The lambda reads mIssuing
            // and mSkipInspections when the verifications finish, not when CheckChildren is
            // called.
            CheckForChildVerifications(finishType, children, ft => CheckForChildInspections(ft, children, callback, mIssuing, mSkipInspections));
        }

        #endregion Private method
    }
}
