/*
 * Shows a tracking bag's tools so the user can mark each one as confirmed present, then reports
 * the result to the service. A static flag guarded by a lock lets only one such overlay be active
 * at a time; a second one finishes itself as soon as it is activated. On accept, if every tool is
 * confirmed the bag is processed at once. Otherwise a chooser offers to leave the unconfirmed
 * tools, mark them missing through a status-assignment overlay, or cancel. ProcessToolsInBag maps
 * the displays to the bag's in-process records, sends one ConfirmTools call under a badge login,
 * invokes the optional callback and finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class TrackingBagConfirmContentsVM : ToolSelectVM<IToolDisplay>
    {
        /// <summary>
        /// Shared by all instances: mIsActive says an overlay of this type is showing. The lock
        /// makes the check-and-set in Activate and the reset in OnFinished happen one at a time.
        /// </summary>
        private static readonly object mLockObject = new object();
        private static bool mIsActive = false;
        private readonly ToolDisplayBag mTrackingBag;
        private readonly Action<List<IToolDisplay>> mCallback;
        /// <summary>
        /// True only on the instance that set mIsActive. This lets OnFinished on a rejected
        /// duplicate leave the other overlay's flag alone.
        /// </summary>
        private bool mIsActiveLocal;

        public TrackingBagConfirmContentsVM(IEnumerable<IToolDisplay> bagTools,
            ToolDisplayBag trackingBagDisplay,
            IDisplayManagerInfo info,
            Action<List<IToolDisplay>> callback = null)
            : base(info,
                   GUIStrings.Confirm + ": " + GUIStrings.TrackingBag + " (" + trackingBagDisplay.IssuedToolDescriptionString + ")",
                   GUIStrings.Waiting,
                   GUIStrings.Confirmed,
                   GUIStrings.Accept, bagTools)
        {
            mTrackingBag = trackingBagDisplay;
            mCallback = callback;
            Log.Write($"Request to confirm {NotSelectedCollection.Count} tools in bag");
        }

        public override void Activate()
        {
            base.Activate();
            // Check and set happen under one lock, so two overlays activating together cannot both
            // pass. The losing one calls OnFinished while still holding the lock, which works
            // because lock is reentrant on the same thread.
            lock (mLockObject)
            {
                if (mIsActive)
                {
                    Log.Write($"Received request to launch while another confirm overlay is active ... immediately cancelling request");
                    OnFinished();
                }
                else
                {
                    mIsActive = true;
                    mIsActiveLocal = true;

                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ConfirmTrackingContainerContents, GUIStrings.ConfirmTrackingContainerContents));
                }
            }
        }

        protected override void OnFinished()
        {
            lock (mLockObject)
            {
                // Example: overlay A activates and sets both flags. B then activates, sees
                // mIsActive and finishes with its own mIsActiveLocal false, so the shared flag
                // stays true until A finishes.
                if (mIsActiveLocal)
                {
                    mIsActive = false;
                    mIsActiveLocal = false;
                }
            }
            base.OnFinished();
        }

        protected override void AcceptResults()
        {
            Log.Write("User input");

            // Any unconfirmed tool leads to a three-way choice. The chooser is launched through
            // the background task helper, and its answer arrives in
            // OnUnconfirmedToolsOptionSelected.
            if (NotSelectedCollection.Count > 0)
            {
                var options = new List<SelectableScreenObject>()
                {
                   new SelectableScreenObject((int) UnconfirmedToolsBagSelection.Leave, GUIStrings.LeaveUnconfirmedToolsInBag),
                   new SelectableScreenObject((int) UnconfirmedToolsBagSelection.MissingSetStatus, GUIStrings.ToolsAreMissingSetStatus),
                   new SelectableScreenObject((int) UnconfirmedToolsBagSelection.Cancel, GUIStrings.Cancel + ": " + GUIStrings.Process)
                };

                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ProcessBasic, Info, () =>
                    new ToolControlGUI.Shared.SelectorLists.MultiItemSelectVM(Info, GUIStrings.UnconfirmedToolsAreInBag, options, OnUnconfirmedToolsOptionSelected).Launch(), null);
            } else
            {
                // Every tool is confirmed, so there are no not-in-bag ids and no status changes to
                // send.
                ProcessToolsInBag(false);
            }
        }

        private void OnUnconfirmedToolsOptionSelected(List<IScreenObject> obj)
        {
            // Only the first chosen option counts. A null or empty selection calls nothing, so
            // this overlay does not finish.
            var item = obj?.FirstOrDefault();
            if (item != null)
            {
                switch (item.Id)
                {
                    case (int) UnconfirmedToolsBagSelection.Leave:
                        Log.Write($"User selected leave tools in bag");
                        ProcessToolsInBag(false);
                        break;

                    case (int) UnconfirmedToolsBagSelection.MissingSetStatus:
                        Log.Write($"User selected missing tools, set status");
                        // Only ToolDisplay entries are passed for status assignment; other display
                        // kinds are left out. The outcome comes back through OnSetStatusResult.
                        new ToolStatusAssignToListVM(NotSelectedCollection.Where(t => t is ToolDisplay).Select(t => t as ToolDisplay).ToList(), Info, null, OnSetStatusResult).Launch();
                        break;

                    case (int) UnconfirmedToolsBagSelection.Cancel:
                        Log.Write($"User selected cancel");
                        OnFinished();
                        break;
                }
            }
        }

        private void OnSetStatusResult(bool accepted)
        {
            Log.Write($"User set status accepted was {accepted}");
            // A rejected status assignment sends nothing and leaves this overlay unfinished.
            if (accepted)
            {
                ProcessToolsInBag(true); 
            }
        }

        private void ProcessToolsInBag(bool includeUnconfirmedTools)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TrackingBagConfirmContents, Info, () =>
            {
                // Maps each display to the bag's WcfToolInProcess record: personal tools by
                // PersonalToolID, ToolDisplay by ToolID. First throws if the bag has no matching
                // record, and any other display type throws NotSupportedException. Either
                // exception happens before the service is called and is handled by
                // ExceptionDisplayHandler.
                List<WcfToolInProcess> updateConfirmedTools(IEnumerable<IToolDisplay> tds)
                {
                    return tds.Select(c =>
                    {
                        if (c is PersonalTools.DropOffPersonalTool tool)
                        {
                            return mTrackingBag.ToolsInProcess.First(tip => tip.PersonalToolID == tool.PersonalTool.Id);
                        }
                        else if (c is ToolDisplay td)
                        {
                            return mTrackingBag.ToolsInProcess.First(tip => tip.ToolID == td.Id);
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }).ToList();
                };

                var tipUpdates = updateConfirmedTools(SelectedCollection);

                List<WcfToolInProcess> notInBagUpdates;
                List<WcfToolStatusUpdate> statusUpdates;
                if (includeUnconfirmedTools)
                {
                    // One timestamp is shared by every status change built in this batch.
                    var eventTime = DateTime.UtcNow;             
                    notInBagUpdates = updateConfirmedTools(NotSelectedCollection);
                    // Each unconfirmed ToolDisplay produces its own WcfUpdate, and all their
                    // ToolStatusChanges are flattened into one list.
                    statusUpdates = NotSelectedCollection
                        .Where(t => t is ToolDisplay)
                        .SelectMany(td => ((ToolDisplay)td).WcfUpdate(eventTime, Info.CurrentEmployee).ToolStatusChanges).ToList();
                }
                else
                {
                    statusUpdates = new List<WcfToolStatusUpdate>();
                    notInBagUpdates = new List<WcfToolInProcess>();
                }
                // Login and logout happen unconditionally here. Confirmed ids, not-in-bag ids and
                // status changes travel in one ConfirmTools call; the last two are empty when
                // includeUnconfirmedTools is false.
                Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.TrackingBagConfirmContents, () =>
                {
                    Info.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, Info.CurrentEmployee.GetBadge(), null);
                    Info.ServiceInterface.ConfirmTools(tipUpdates.Select(tip => tip.Id).ToList(),
                                                        notInBagUpdates.Select(tip => tip.Id).ToList(),
                                                        statusUpdates);
                    Info.ServiceInterface.LogOut();
                }, false, true);

                // Allow caller to hook into the results ... return the confirmed tools
                mCallback?.Invoke(SelectedCollection.ToList());

                // Goes through the override above, so the single-instance flag is released before
                // the base finish runs.
                OnFinished();
            });
        }
    }
}
