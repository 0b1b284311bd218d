using Database;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DrawerState;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolControlGUI;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.OpticalToolBox;
using ToolControlGUI.Shared.Images;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Any contexts that do manual confirm of unconfirmed pockets are expected to create a list of ToolDetectionMonitor.ToolConfirmSet objects that can be 
    /// resolved with this VM.  These objects generally wrap a single PocketNeedingConfirm object and a list of ReturnCandidates which need to be condensed
    /// down to just the best choice.  Also, if forcedToolValidateStatusCache is provided, we will force those drawer detection objects to be updated
    /// </summary>
    public class ManualResolveUnconfirmedPocketsVM
    {
        private Action<bool> mCallback;
        private readonly List<ToolDetectionMonitor.ToolConfirmSet> mSetsNeedingManualConfirm;
        private readonly List<ToolDetectData> mVerifies;
        private List<ToolDetectData> mNeedsConfirms;
        private PickPocketFromReturnCandidatesVM mManualSetPicker;
        private readonly IDeviceInfo mInfo;
        private readonly int mDrawerNumber;
        private readonly object mLockObject = new object();
        private IDrawerStateChangeEventProvider mDrawerChangeEventProvider;
        private PickUsersToResolvePocketsVM mUserPicker;
        private VerificationOverlayVM mVerifyOverlay;
        private NeedsConfirmClearPickerVM mConfirmClearOverlay;
        private bool mIsCancelled;

        //This is included in the expected params because if the drawer is opened and closed again during the verify, the verify has to be restarted
        private readonly List<ToolDetectData> mForcedValidateCache;
        private readonly bool mForceValidateIncludesAllUsers;
        private ImageSource mDrawerImageSource;
        private List<int> mSelectedUserIds;

        public ManualResolveUnconfirmedPocketsVM(int drawerNumber, List<ToolDetectionMonitor.ToolConfirmSet> setsNeedingManualConfirm, List<ToolDetectData> toolsNeedingReturnVerify, IDeviceInfo deviceInfo,
                                                 IDrawerStateChangeEventProvider drawerChangeEventProvider, Action<bool> callback, List<ToolDetectData> drawerCacheForceValidate = null, bool validateCacheForAllUsers = false)
        {
            //Setup the sets needing confirm and the return verifies arrays
            mSetsNeedingManualConfirm = setsNeedingManualConfirm;
            mCallback = callback;
            mInfo = deviceInfo;
            mDrawerNumber = drawerNumber;
            mDrawerChangeEventProvider = drawerChangeEventProvider;
            mVerifies = toolsNeedingReturnVerify;
            mNeedsConfirms = new List<ToolDetectData>();
            mForcedValidateCache = drawerCacheForceValidate;
            mForceValidateIncludesAllUsers = validateCacheForAllUsers;

            //Confirm this constructor was called correctly
            bool anyUniques = setsNeedingManualConfirm.Any(s => s.HasUnique);
            // A set has to need a unique pick, involve other users, have a verify, or come with a
            // forced-validate cache; otherwise there is nothing for this flow to do and
            // construction fails.
            bool anyAllUserPocketsHaveManyCandidates = setsNeedingManualConfirm.Any(s => s.HasOtherUsers);  
            if (!anyUniques && !anyAllUserPocketsHaveManyCandidates && mVerifies.Count == 0 && drawerCacheForceValidate == null)
            {
                throw new Exception("No unique, verify, other user sets, or forceValidateCache provided, manual confirm not necessary");
            }

            //Register for drawer open closed events (if supported)
            lock (mLockObject)
            {
                if (mDrawerChangeEventProvider != null)
                {
                    mDrawerChangeEventProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;
                }

                //Mark all sets with this flag so it's always shown until they are manually resolved
                setsNeedingManualConfirm.ForEach(s => s.PocketsNeedingConfirm.ForEach(p => p.MultipleOptionsNotSelected = true));

                //If we don't have any other issued candidates for any of the tools, start by doing verifies
                if (!anyAllUserPocketsHaveManyCandidates)
                {
                    AdvanceToNextSet();
                }
                //If we do have issued candidates, start by prompting to resolve the user picks
                else
                {
                    //Collect all the users that are possible candidates
                    IEnumerable<WcfEmployee> possibleCandidates = setsNeedingManualConfirm.SelectMany(s => s.ReturnCandidates.Select(ts => ts.ToolData.IssuedTool.Employee));
                    // Candidates are made distinct by employee Id, keeping the first instance, so
                    // each owner is offered once however many pockets they could fill.
                    List<WcfEmployee> distinctCnadidates = possibleCandidates.GroupBy(e => e.Id).Select(g => g.First()).ToList();

                    //Prompt the user to pick which owners can finish resolving the unconfirmed pockets
                    mUserPicker = new PickUsersToResolvePocketsVM(distinctCnadidates, setsNeedingManualConfirm, mInfo, OnUserOptionSelected);
                    mUserPicker.Launch();
                }
            }
        }

        /// <summary>
        /// Called if the drawer is opened or closed while the verify is running
        /// </summary>
        private void OnDrawerStateChangedEvent(DrawerStateChangeData data)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                // Drawer events can arrive while an overlay callback is running, so every state
                // change is serialised on mLockObject.
                lock (mLockObject)
                {
                    // Only the first close is acted on; mIsCancelled stops a second close event,
                    // or an open event, from cancelling again.
                    if (!mIsCancelled && !data.IsOpen)
                    {
                        mIsCancelled = true;
                        Common.Log.Write(Common.Log.Type.Error, "Drawer closed during manual confirm, cancelling dialog");

                        //Cancel any overlays that are launched
                        if (mUserPicker != null)
                        {
                            mUserPicker.CancelCommand.Execute(null);
                        }
                        else if (mConfirmClearOverlay != null)
                        {
                            mConfirmClearOverlay.CancelCommand.Execute(null);
                        }
                        else if (mManualSetPicker != null)
                        {
                            mManualSetPicker.CancelCommand.Execute(null);
                        }
                        else if (mVerifyOverlay != null)
                        {
                            mVerifyOverlay.CancelCommand.Execute(null);
                        }
                        else
                        {
                            // With no overlay open there is no callback to finish the flow, so the
                            // drawer-closed result is reported here.
                            Finish(wasEventCancelled:true);
                        }
                    }
                }
            }, ConditionLocations.IssueReturn_ManualResolvePocketDrawerClosedMidVerify).Invoke();
        }

        /// <summary>
        /// Unsubscribes from drawer events and clears the callback so the caller is notified at
        /// most once, even if several paths reach Finish.
        /// </summary>
        private void Finish(bool wasEventCancelled = false)
        {
            if (mDrawerChangeEventProvider != null)
            {
                mDrawerChangeEventProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
            }

            mCallback?.Invoke(wasEventCancelled);
            mCallback = null;
            mDrawerChangeEventProvider = null;
        }

        private void OnManualSelectionResult(bool goodResult)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        // Cleared before anything else so a drawer close arriving after this point
                        // no longer tries to cancel a picker that has already closed.
                        mManualSetPicker = null;
                        if (!goodResult)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                            return;
                        }

                        AdvanceToNextSet();
                    }
                }
                catch (Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.IssueReturn_ManualResolvePocketsManualSelectionResult).Invoke();
        }

        /// <summary>
        /// Call to advance to the next set that needs manual confirm
        /// </summary>
        private void AdvanceToNextSet()
        {
            //If we are complete with the sets, move onto any clear confirms
            if (mSetsNeedingManualConfirm.Count == 0)
            {
                AggregateForcedVerifyChecksIntoListAndStartVerify();
                return;
            }

            //Pop and keep track of the current set, then call to have it's overlay (if needed) called
            var currentSet = mSetsNeedingManualConfirm[0];
            // Sets are consumed from the front of the caller's list, so that list is emptied as
            // resolution goes on.
            mSetsNeedingManualConfirm.RemoveAt(0);
            HandleCurrentSet(currentSet);
        }

        private void HandleCurrentSet(ToolDetectionMonitor.ToolConfirmSet currentSet)
        {
            //If we are handling things on behalf of a user, check if they are the only issue candidate for the tool
            if (mSelectedUserIds != null && !currentSet.HasUnique)
            {
                int totalPotentialLoadedIntoDrawerCount = currentSet.PotentialReturnCountForEmployeeList(mSelectedUserIds);
                // Auto-resolve only when the selected owners account for exactly as many pocket
                // candidates as there are unconfirmed pockets, or when a single owner has more
                // candidates than pockets; any other mix falls through to the manual picker.
                if (totalPotentialLoadedIntoDrawerCount == currentSet.PocketsNeedingConfirm.Count || mSelectedUserIds.Count == 1 && totalPotentialLoadedIntoDrawerCount > currentSet.PocketsNeedingConfirm.Count)
                {
                    Common.Log.Write($"Auto-resolved set for {currentSet.PocketsNeedingConfirm.Count} tools {currentSet.PocketsNeedingConfirm[0].ToolData?.DisplayName}");
                    //We need the pockets that are this users, and the pockets that would be candidates to return this users tools
                    var pocketsForSelectedUsers = currentSet.PocketsNeedingConfirm.Where(pnc => mSelectedUserIds.Any(sui => pnc.ToolData.IsIssuedForEmployee(sui))).ToList();
                    var candidatesForSelectedUsers = currentSet.ReturnCandidates.Where(pnc => mSelectedUserIds.Any(sui => pnc.ToolData.IsIssuedForEmployee(sui))).ToList();
                    foreach (var pocket in pocketsForSelectedUsers)
                    {
                        pocket.Issued = false;
                        pocket.Confirmed = true;
                        pocket.ManuallyConfirmed = true;
                        pocket.MultipleOptionsNotSelected = false;
                        currentSet.PocketsNeedingConfirm.Remove(pocket);
                        // The pocket is removed from both lists here, so the candidate loop below
                        // only pairs the remaining pockets with candidates that were not already
                        // matched to themselves.
                        candidatesForSelectedUsers.Remove(pocket);
                    }
                    foreach (var issuedPocket in currentSet.PocketsNeedingConfirm)
                    {
                        // First() throws if the selected owners have fewer unmatched candidates
                        // than remaining pockets; the exception reaches the catch in
                        // OnManualSelectionResult, which finishes the process before rethrowing.
                        var returnCandidate = candidatesForSelectedUsers.First();
                        // Each remaining pocket takes the next candidate in list order, e.g. two
                        // pockets and candidates A, B gives pocket1 to A and pocket2 to B.
                        issuedPocket.SwapPockets(returnCandidate);
                        issuedPocket.Issued = false;
                        issuedPocket.Confirmed = true;
                        issuedPocket.ManuallyConfirmed = true;
                        issuedPocket.MultipleOptionsNotSelected = false;
                        candidatesForSelectedUsers.RemoveAt(0);
                    }
                    // Reuses the normal completion path so the next set is popped under the same
                    // lock and error handling as a manual pick.
                    OnManualSelectionResult(true);
                    return;
                }
            }

            //Launch the dialog that will prompt the user to manually select which pocket goes to which return candidate
            mManualSetPicker = new PickPocketFromReturnCandidatesVM(currentSet, DrawerImageSource, mInfo, OnManualSelectionResult);
            mManualSetPicker.Launch();
        }

        private void AggregateForcedVerifyChecksIntoListAndStartVerify()
        {
            //If we have a cache to potentially force validation on, filter applicable items down into the verify list, this ensures that any
            //issued / unconfirmed tools also get properly validated if the drawer is opened closed opened during a manual confirm flow
            if (mForcedValidateCache != null)
            {
                //First take all the not issued tools that have a needs verify status and aren't in the existing verifies and add them in
                var othersWithNeedVerifyStatus = mForcedValidateCache
                                            .Where(t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsVerification) != null && !t.ToolData.IsIssued && 
                                                        !mVerifies.Any(v => v.ToolData.Id == t.ToolData.Id))
                                            .ToList();
                int countBefore = mVerifies.Count;
                //If our flow was a manual confirm all, then we attempted to return the tools without resolving all user pockets, so just add them all
                if (mForceValidateIncludesAllUsers)
                {
                    mVerifies.AddRange(othersWithNeedVerifyStatus);
                }
                //Otherwise it was per user, so only add the ones that are for the current user
                else
                {
                    // When the flow was per user, only tools whose needs-verify status belongs to
                    // the current employee are added.
                    mVerifies.AddRange(othersWithNeedVerifyStatus.Where(t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsVerification)?.Employee.Id == mInfo.CurrentEmployee.Id));
                }
                int countAfter = mVerifies.Count;
                Common.Log.Write($"Added {countAfter - countBefore} extra tools with needs verify status to list");

                //If the user has the ability, also capture the needs confirm tools in the cache (if present)
                if (mInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.ToolTest])
                {
                    //First do any for which the drawer was opened with all users, available from any user
                    if (mForceValidateIncludesAllUsers)
                    {
                        mNeedsConfirms = mForcedValidateCache
                                          .Where(t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm) != null && !t.ToolData.IsIssued)
                                          .ToList();
                    }
                    //otherwise it would be per user, so only add the ones that are for the current user
                    else
                    {
                        mNeedsConfirms = mForcedValidateCache
                                            .Where(t => t.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm)?.Employee.Id == mInfo.CurrentEmployee.Id && !t.ToolData.IsIssued)
                                            .ToList();
                    }
                }
            }

            //Determine if we have any confirm clear tools and start with them, otherwise go to verify
            if (mNeedsConfirms.Count > 0)
            {
                AdvanceToNextNeedsConfirm();
            }
            else
            {
                AdvanceToNextVerify();
            }
        }

        /// <summary>
        /// Call to advance to the next tool that needs its drawer pocket confirmed
        /// </summary>
        private void AdvanceToNextNeedsConfirm()
        {
            //If we are complete with the list of needs confirms, move onto verify
            if (mNeedsConfirms.Count == 0)
            {
                Common.Log.Write("Process successfully completed");
                AdvanceToNextVerify();
                return;
            }

            //Keep track of the current needs confirm and call to launch its overlay
            HandleCurrentNeedsConfirm();
        }

        private void HandleCurrentNeedsConfirm()
        {
            var needsConfirmTool = mNeedsConfirms[0];

            //Find tools with the same master that aren't the current tool (e.g. issued or unique dups of the current tool without a color tag)
            var nonTargetSameMasterDups = mForcedValidateCache.Where(t => t.ToolData.MasterTool.Id == needsConfirmTool.ToolData.MasterTool.Id && t.ToolData.Id != needsConfirmTool.ToolData.Id &&
                                                                    !t.ToolData.ToolInfo.ColorTag.HasValue && (t.ToolData.IsIssued || t.ToolData.IsUnique())).ToList();

            List<ToolDetectData> orderedDetectData = new List<ToolDetectData>() { needsConfirmTool };
            orderedDetectData.AddRange(nonTargetSameMasterDups);
            List<ToolDetectDataNeedsConfirmClear> loadableIds;
            using (var dp = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dp.Open();
                loadableIds = orderedDetectData.Select(tdd => new ToolDetectDataNeedsConfirmClear(tdd, false, mInfo.DeviceParameters.ServiceParameters.UserDefinedFieldTitleTool01, mInfo.DeviceParameters.ServiceParameters.UserDefinedFieldTitleTool02, dp)).ToList();
            }
            // The entry with null data adds the unknown choice, so the operator can always pick it
            // even when no listed tool matches.
            loadableIds.Add(new ToolDetectDataNeedsConfirmClear(null, false, null, null, null)); //This is to force the unknown option in the list

            //Get rid of any duplicate names
            var distinct = loadableIds.GroupBy(s => s.DisplayName).Select(g => g.First()).ToList();

            //Show the overlay so they can select which one is correct
            mConfirmClearOverlay = new NeedsConfirmClearPickerVM(distinct, DrawerImageSource, mInfo, OnNeedsConfirmPickResponse);
            mConfirmClearOverlay.Launch();
        }

        private void OnNeedsConfirmPickResponse(bool confirmed)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        mConfirmClearOverlay = null;

                        //If the user bailed out on us, stop the whole process
                        if (mIsCancelled)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                            return;
                        }

                        // The head item is removed only after its overlay reports back, so the
                        // list front is always the tool currently shown.
                        mNeedsConfirms.RemoveAt(0);
                        AdvanceToNextNeedsConfirm();
                    }
                }
                catch (Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.IssueReturn_ManualResolvePocketsConfirmClearManualResolve).Invoke();
        }

        /// <summary>
        /// Call to advance to the next tool that needs the verify overlay opened
        /// </summary>
        private void AdvanceToNextVerify()
        {
            //If we are complete with the list of verifies, finish
            if (mVerifies.Count == 0)
            {
                Common.Log.Write("Process successfully completed");
                Finish();
                return;
            }

            //Keep track of the current verify and call to have it's overlay (if needed) called
            HandleCurrentVerify();
        }

        private void HandleCurrentVerify()
        {
            //Store the determined first and second verification types and make variables to keep track of the two used in the overlay
            int? firstVerificationId = null, secondVerificationId = null;
            string overrideStatus = null;
            bool verifyForIssue = false, verifyForReturn = false;

            //Grab the current tool we are handling
            var verifyTool = mVerifies[0];

            //If we have not done return verify, check for returns
            if (!verifyTool.ReturnVerified)
            {
                // When the flow covers all users, no employee Id is passed, so declined
                // verifications from any user count.
                if (verifyTool.ToolData.IsVerificationPreviouslyDeclinedReturnCandidate(!mForceValidateIncludesAllUsers ? mInfo.CurrentEmployee.Id : (int?)null) || verifyTool.RequiresVerifyToReturn || 
                    verifyTool.ToolData.IsVerificationPreverifyReturnCandidate(mInfo.CurrentEmployee.Id))
                {
                    verifyForReturn = true;
                    firstVerificationId = verifyTool.ToolData.MasterTool.ReturnVerify.Value;
                    // An issued tool being return-verified is shown with the not-returned status
                    // instead of its own.
                    overrideStatus = verifyTool.Issued ? EnumStrings.ToolStatuses_NotReturned : null;
                }
            }

            //If we have not done issue verify, check for issues
            if (!verifyTool.IssueVerified)
            {
                if (verifyTool.RequiresVerifyToIssue || verifyTool.ToolData.IsVerificationPreviouslyDeclinedIssueCandidate(!mForceValidateIncludesAllUsers ? mInfo.CurrentEmployee.Id : (int?)null))
                {
                    verifyForIssue = true;
                    // When return and issue verifications are the same, only one is run and it
                    // sets both flags in OnVerifyResult.
                    if (firstVerificationId.HasValue)
                    {
                        //If the current first verification is not the same as the issue verification, set it as the second
                        if (firstVerificationId != verifyTool.ToolData.MasterTool.IssueVerify.Value)
                        {
                            secondVerificationId = verifyTool.ToolData.MasterTool.IssueVerify.Value;
                        }
                    }
                    else
                    {
                        firstVerificationId = verifyTool.ToolData.MasterTool.IssueVerify;
                    }
                }
            }

            //If we have a verification id, instantiate the verify overlay
            if (firstVerificationId != null)
            {
                mVerifyOverlay = new VerificationOverlayVM(mInfo, verifyTool.ToolData, firstVerificationId.Value, verifyForIssue, verifyForReturn,
                    finishType => OnVerifyResult(finishType.ToTriStateResponse(), firstVerificationId, secondVerificationId), () =>
                {
                    new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, verifyTool.ToolData.Id, true, true).Launch();
                }, overrideStatus);
                mVerifyOverlay.Launch();
            }
            //Otherwise just call the handler and move onto the next item for testing
            else
            {
                Common.Log.Write(Common.Log.Type.Error, "no verifications found for tool, skipping");
                // A tool with no applicable verification counts as passed so the queue keeps
                // moving.
                OnVerifyResult(true, null, null);
            }
        }

        private void OnVerifyResult(bool? verified, int? verificationId, int? nextVerificationId)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        //Remove the first tool in the list for which we have confirm the result of
                        var toolData = mVerifies[0];
                        mVerifyOverlay = null;

                        //If we're cancelled or we didn't get a result, finish
                        if (verified == null || mIsCancelled)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                        }
                        //Otherwise we're good, move onto either the next verify or the next tool
                        else
                        {
                            // Both checks can match when return and issue use the same
                            // verification id, so one answer sets both flags.
                            if (verificationId == toolData.ToolData.MasterTool.ReturnVerify)
                            {
                                toolData.ReturnVerified = verified.Value;
                            }
                            if (verificationId == toolData.ToolData.MasterTool.IssueVerify)
                            {
                                toolData.IssueVerified = verified.Value;
                            }
                            if (verified.Value)
                            {
                                // The stored verification is updated only on a pass; a fail still
                                // advances to the next tool.
                                toolData.ToolData.UpdateVerificationAfterResponse(verified, mInfo.CurrentEmployee, verificationId);
                            }

                            //The nextVerificationId will be populated if there is both a return status verify and an issue status verify to handle
                            //If the user bailed out of the verify, however, then we can't continue to the next verify, so advance to the next tool
                            if (verified.Value && nextVerificationId != null)
                            {
                                HandleCurrentVerify();
                            }
                            else
                            {
                                // The tool leaves the queue only once all its verifications are
                                // done or one fails.
                                mVerifies.RemoveAt(0);
                                AdvanceToNextVerify();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Finish();
                    throw;
                }
            }, ConditionLocations.IssueReturn_ManualResolvePocketsVerifyFail).Invoke();
        }

        /// <summary>
        /// Lazily instantiates the drawer images
        /// </summary>
        private ImageSource DrawerImageSource => mDrawerImageSource ?? (mDrawerImageSource = new TrainedDrawerImageGetter(mDrawerNumber, mInfo.Device.SerialNumber, null).ImageSource);

        private void OnUserOptionSelected(List<IScreenObject> selectedUsers)
        {
            mInfo.ErrorHandlerFactory.Get(() =>
            {
                try
                {
                    lock (mLockObject)
                    {
                        mUserPicker = null;
                        if (selectedUsers == null || mIsCancelled)
                        {
                            Common.Log.Write("Process cancelled");
                            Finish();
                            return;
                        }

                        //Track the introduced user ids and move onto the manual confirms
                        mSelectedUserIds = selectedUsers.Select(su => su.Id).ToList();
                        AdvanceToNextSet();
                    }
                }
                catch (Exception)
                {
                    // Unlike the other handlers, a failure here reports the process as cancelled
                    // by an event.
                    Finish(true);
                    throw;
                }
            }, ConditionLocations.IssueReturn_ManualResolveUserOptionSelected).Invoke();
        }
    }
}
