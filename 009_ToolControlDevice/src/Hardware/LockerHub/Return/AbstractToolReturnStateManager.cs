using Common;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Printer;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using CommitProcessResults = ToolControlGUI.ToolCrib.CommitProcessResults;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Return
{
    /// <summary>
    /// Drives one return session as a fixed task chain: select tools, optionally confirm status,
    /// force a tag scan, open the door and commit, then loop or finish. Each step must call
    /// NextTask exactly once, directly or from a UI callback, or the chain stalls.
    /// </summary>
    public abstract class AbstractToolReturnStateManager: AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Currently selected tool to return. If it is null, there are no more tools (left) to return
        /// </summary>
        protected ToolDisplay mCurrentReturnSelection;

        /// <summary>
        /// These are all of the tools which need to be returned, passed in from class creator. If there are more
        /// than one, it will need to return all of them in one session. There is also an option allow the user to scan for
        /// a tool (those previously unknown to the workflow), select, and return
        /// </summary>
        private List<ToolDisplay> mPreselectedReturnList;

        /// <summary>
        /// If asserted, (and only works if there is one pre-selected tool) the caller has claimed to have already scanned the tool to prepare it
        /// for return, so the screen to do so should not be shown again during this workflow
        /// </summary>
        private readonly bool mPreselectedSingleToolReturnAlreadyScanned;

        /// <summary>
        /// This is the cached tool selection order required to return tools one at a time to available doors
        /// </summary>
        private Queue<ToolDisplay> mReturnSelectionQueue;

        /// <summary>
        /// Just a place to hold the tool cache to make the queries inside less complex
        /// </summary>
        private readonly ToolDisplayCache mToolDisplayCache;

        /// <summary>
        /// If asserted, items returned will be posted to this employee's account, allowing for
        /// doors/items to be presented to this user. This only applies to non-pre-selected items.
        /// This is a nullable target employee, allowing for all named employees to be used as targets
        /// if there is no target employee, just process or ask about all tools available as normal.
        /// </summary>
        private readonly WcfEmployee mTargetEmployee;
        
        // Holds the data that will go on the receipt
        private readonly List<ToolDisplay> mReturnedTools = new List<ToolDisplay>();

        // Keeps the list of updates that we will show on the issue summary
        private readonly List<WcfToolChangeUpdate> mUpdateList;

        // This is a local tool list, will serve to grab all tools available only once and then handle plucking tools as needed
        private DelayedCommitToolDisplayListVM mToolList;

        // invalid tag scan or no response
        protected FxUserErrorReportingVM mDiagnosticsHandler;

        #region Options

        /// <summary>
        /// Forces a confirm of tool status and/or return of that status prior to allowing the door to open for the return operation
        /// </summary>
        private readonly bool mForceStatusConfirmPriorToDoorOpen = false;

        /// <summary>
        /// When enabled, overlay will show the issue summary and accept tag scan actions - whenever
        /// a valid tool tag is scanned which is issued, this is taken as a request to restart the
        /// issue process to also claim that tool tag scanned, preserving any selected drawers and
        /// continuing from any prior selections.
        ///
        /// Note it is also only valid if the issue process is started with no tools selected for issue,
        /// that is so the same screen cannot be overwritten by the summary activity and cause some
        /// confusion or loss of user data.
        /// </summary>
        private readonly bool mAllowSummaryScan = false;

        /// <summary>
        /// Option to allow selecting and returning multiple tools in one session
        /// </summary>
        private readonly bool mAllowMultiSelectReturn = false;

        /// <summary>
        /// Option to enable forcing of a tag scan for the return step
        /// </summary>
        private readonly bool mForceReturnTagScan = true;

        /// <summary>
        /// Guards the handling of summary scans
        /// </summary>
        private readonly object mScanLock = new object();

        /// <summary>
        /// Option to allow the user to opt out of tag scans
        /// </summary>
        private bool mTagScanUserOptOut = false; // defaults to off

        #endregion

        protected AbstractToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache,
            WcfEmployee targetEmployee, List<ToolDisplay> preSelectedReturnList = null, bool preSelectedSingleToolReturnAlreadyScanned = false)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mPreselectedReturnList = preSelectedReturnList;
            mPreselectedSingleToolReturnAlreadyScanned = preSelectedSingleToolReturnAlreadyScanned;
            mAllowMultiSelectReturn = mInfo.DeviceConfig.LockerHubAllowMultiSelectReturn;
            mForceReturnTagScan = mInfo.DeviceConfig.ToolConfirms.HasFlag(ToolConfirmOptions.ScanTagOnReturn);
            mAllowSummaryScan = mInfo.DeviceConfig.ToolScanActions.HasFlag(ToolScanActionOptions.ScanTagOnMenuIssue);
            mForceStatusConfirmPriorToDoorOpen = false;
            mTargetEmployee = targetEmployee;
            mUpdateList = new List<WcfToolChangeUpdate>();
            mToolList = new DelayedCommitToolDisplayListVM(mInfo,
                mInfo.SessionEmployee,
                mInfo.DeviceLocation.Id);
        }

        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectToolsForReturn,
                ShowConfirmSetStatusUI,
                HandleMultiSelectForceTagScan,
                HandleToolReturn,
                CheckForAdditionalTools
            };
        }

        private void SelectToolsForReturn()
        {
            // The failure handler still calls NextTask so the chain does not stall when an
            // exception is shown.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolReturnStateManager_SelectToolsForReturn, mInfo, () =>
            {
                // Queued tools from an earlier multi-tool selection are taken one per pass before
                // any new selection is offered.
                if (mReturnSelectionQueue?.Count > 0)
                {
                    mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
                    NextTask();
                }
                else
                {
                    mCurrentReturnSelection = null;
                    // The opt-out applies only within a single return session.
                    mTagScanUserOptOut = false;  // Reset the tag scan out-out for each return session

                    // Grab list of tools eligible to return
                    var toolCandidateList = GetListOfIssuedToolCandidatesForReturn(); 

                    // Preselected tools skip the picker. Each one is looked up again in the
                    // freshly loaded list, because the objects that were passed in may be stale or
                    // may not come from this location. Ids that are not found are logged and
                    // dropped.
                    if (mPreselectedReturnList != null)
                    {
                        // A pre-defined list of tools was passed to this constructor, these should be the tools that are to be returned
                        // We need to validate that these are found in the tool database just in case they came from a user scan or some other giant as of yet hidden mystery
                        // Also, we need to make sure the inventory queries are updated to grab latest inventory since the passed objects could be stale (?)
                        var tempPreselectedReturnList = new List<ToolDisplay>(mPreselectedReturnList.Count);
                        foreach(var preSelect in mPreselectedReturnList)
                        {
                            var requestedTool = mToolList.Tools.FirstOrDefault(t => t.Id == preSelect.Id);
                            if (requestedTool != null)
                            {
                                // The caller's scan left the device-scan status on the tool only
                                // so it could be matched. Clearing it keeps the tool from looking
                                // scanned in later steps.
                                if (mPreselectedSingleToolReturnAlreadyScanned)
                                {
                                    // If the caller says the tool has already been scanned for us, we want to clear the status that the
                                    // tag scan added to the tool - it was added so we could match - not active status
                                    requestedTool.GetToolStatusDisplay(ToolStatuses.TagScanCompleteAtDevice)?.Clear();
                                }
                                tempPreselectedReturnList.Add(requestedTool);
                            }
                            else
                            {
                                Log.Write(Log.Type.Debug,$"Did not find requested return tool id {preSelect.Id}");
                            }
                        }
                        // If none of the preselected tools is found, no current tool is set and
                        // the remaining steps pass through to the summary.
                        BackgroundTaskToolReturn(tempPreselectedReturnList);
                        NextTask();
                    }
                    else if (toolCandidateList.Count > 0)
                    {
                        Log.Write($"Showing user {toolCandidateList.Count} options for return");

                        // Only flex hub compartments have LEDs, so only those are lit to show
                        // which doors can be used.
                        var flexHubsInList = toolCandidateList
                            .Where(rtc => WcfCompartment.IsCompartmentNumberFlexHub(rtc.CompartmentInfo.CompartmentNumber))
                            .Select(t => t.CompartmentInfo.CompartmentNumber).ToList();

                        // Opportunity to signal the user which doors are available
                        DoorOperations.SetLeds(mInfo, flexHubsInList, LedStatesDralaNix.AmberSlowBlink, LedStatesDralaNix.AmberSolid, null);

                        if (mAllowMultiSelectReturn)
                        {
                            // Select multiple and return only those selected
                            var availableTools = mToolList.Tools.ToList();
                            // The picker's callback may hand back null or an empty list;
                            // BackgroundTaskToolReturn then leaves no current tool.
                            new ReturnToolSelectVM(
                                    mInfo,
                                    toolCandidateList,
                                    null,
                                    availableTools,
                                    true,
                                    tools =>
                                    {
                                        Log.Write(
                                            $"User selected {tools?.Count.ToString() ?? "0"} tools for return (MultiSelect)");
                                        BackgroundTaskToolReturn(tools);
                                        NextTask();
                                    })
                                .Launch();
                        }
                        else
                        {
                            // Select a single tool to return
                            new ToolSingleSelectVM(LocalizedText.GUIStrings.SelectForReturn, mInfo,
                                    toolCandidateList, t =>
                                    {
                                        Log.Write(
                                            $"User selected {(t == null ? "0" : "1")} tools for return (SingleSelect)");
                                        // A null selection means the picker was cancelled; the
                                        // later steps skip the return and go to the summary.
                                        mCurrentReturnSelection = t;
                                        NextTask();
                                    },
                                    true,
                                    new List<SortDescription>
                                    {
                                        new SortDescription(
                                            $"{nameof(ToolDisplay.CompartmentInfo)}.{nameof(WcfCompartment.CompartmentNumber)}",
                                            ListSortDirection.Ascending)
                                    },
                                    requireTagScanForTaggedTools: mForceReturnTagScan)
                                .Launch();
                        }
                    }
                    else
                    {
                        Log.Write("No available options for return");
                        // Acknowledging this message advances the chain with no current tool,
                        // which leads to the summary.
                        new MessageOverlayVM(LocalizedText.GUIStrings.NoneAvailable,
                            mInfo,
                            () => NextTask(),
                            0,
                            false,
                            false).Launch();
                    }
                }
            }, () => NextTask());
        }

        private void ShowConfirmSetStatusUI()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolReturnStateManager_ShowConfirmSetStatusUI, mInfo, () =>
            {
                // mForceStatusConfirmPriorToDoorOpen is set to false in the constructor, so this
                // step always passes straight through as written.
                if (mCurrentReturnSelection != null && mForceStatusConfirmPriorToDoorOpen)
                {
                    new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection, mInfo, mToolDisplayCache,
                            mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                            (td, accept) =>
                            {
                                // If the user declines, the tool is dropped and the door is never
                                // opened for it.
                                if (!accept)
                                {
                                    mCurrentReturnSelection = null;
                                }
                                NextTask();
                            }).Launch();
                }
                else
                {
                    NextTask();
                }
            },
            () =>
           {
               mCurrentReturnSelection = null;
               NextTask();
           });
        }

         /// <summary>
        /// This function is only necessary to handle the presence of lower status' such as pending return that will prevent the user from retrieving
        /// the tool which they are trying to scan for return. In this case (and only when multiple tools are returned and we need that first tag scan) we need to 
        /// remove the status (this is analogous to confirming the status of the scanned tool and switching it to active status)
        /// after confirming the user wants to return the tools previously selected without that tool
        ///
        /// This function also handles tools requiring confirm tag on return
        /// </summary>
        private void HandleMultiSelectForceTagScan()
        {
            // The scan prompt only runs when there is a tagged current tool, the caller did not
            // already scan it, and the configuration forces a return scan.
            if (mCurrentReturnSelection?.ToolInfo?.Tag != null && !mPreselectedSingleToolReturnAlreadyScanned && // No need to handle only when this cannot happen or not requested
                mForceReturnTagScan)
            {
                // Only in multi-tool sessions (multi-select or preselected list) is the current
                // tool offered alongside the queued ones; single-select already forced the scan
                // inside its own picker.
                if (mAllowMultiSelectReturn || mPreselectedReturnList?.Count > 0)
                {
                    // After the user opts out once, the rest of this session skips the prompt; the
                    // flag is reset when a fresh selection starts.
                    if (mTagScanUserOptOut == false)
                    {
                        // Include not only the current selection but the others as those will also be returned when this selection is returned
                        List <ToolDisplay> toolsToPromptScanUnordered = mReturnSelectionQueue
                            .ToList()
                            .Where(t => !string.IsNullOrEmpty(t.ToolInfo.Tag))
                            .ToList();
                        // The current tool is added without the tag filter, which is safe because
                        // the outer check already required its tag.
                        toolsToPromptScanUnordered.Add(mCurrentReturnSelection);
                        Log.Write($"{toolsToPromptScanUnordered.Count} tools require tag scan to return");

                        var userErrorCodes = new List<FxDoorOperationCancelReasons>
                        {
                            FxDoorOperationCancelReasons.NoToolTagScanned,
                            FxDoorOperationCancelReasons.NoTagScanUserOptOut
                        };

                        mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, userErrorCodes);
                        
                        var selectVM = new ToolSingleSelectVM(LocalizedText.GUIStrings.ToolsRequireTagScanForReturn + "\n" +
                                                              LocalizedText.GUIStrings.ScanTagToContinueReturn,
                            mInfo, toolsToPromptScanUnordered,
                            t =>
                            {
                                Log.Write($"{(t == null ? "Cancel" : "Confirmed")} tool tag for return");
                                if (t != null)
                                {
                                    // This is equivalent to the scan completed for this tool, so mark it as such as it is required to return
                                    var tagScanStatus = t.GetToolStatusDisplay(ToolStatuses.TagScanCompleteAtDevice);
                                    if (tagScanStatus != null)
                                    {
                                        // The scan only identified the tool; clearing the status
                                        // keeps later steps from treating it as a completed device
                                        // scan.
                                        tagScanStatus.Clear(); //We don't want to operate later as if the tool has been scanned, because it hasn't, it was only confirmed after scan
                                    }

                                    // This prevents the loop from altering the selection list we are currently operating over
                                    if (!ReferenceEquals(t, mCurrentReturnSelection))
                                    {
                                        // Reorder the tool selection to make the currently selected tool the last tool returned
                                        var updatedReturnQueueTools = mReturnSelectionQueue.ToList();
                                        updatedReturnQueueTools.Add(mCurrentReturnSelection);
                                        updatedReturnQueueTools.Remove(t);
                                        mReturnSelectionQueue = new Queue<ToolDisplay>(updatedReturnQueueTools);
                                        mCurrentReturnSelection = t;
                                    }
                                }
                                else
                                {
                                    // If the user cancelled, then remove only the current item from the workflow
                                    mCurrentReturnSelection = null;
                                }
                                NextTask();
                            },
                            true,
                            new List<SortDescription>
                            {
                                new SortDescription(
                                    $"{nameof(ToolDisplay.CompartmentInfo)}.{nameof(WcfCompartment.CompartmentNumber)}",
                                    ListSortDirection.Ascending)
                            },
                            mDiagnosticsHandler.ShowUserErrorReportingOptions,
                            true,
                            false,
                            0);

                        // Choosing an error reason ends the picker from outside its own callback,
                        // so this handler has to cancel the picker and advance the chain itself.
                        mDiagnosticsHandler.ErrorCallback = selection =>
                        {
                            Log.Write($"User selected {selection}");
                            switch (selection)
                            {
                                // Abandons only the current tool; any queued tools are still
                                // returned.
                                case FxDoorOperationCancelReasons.NoToolTagScanned:
                                    {
                                        mCurrentReturnSelection = null;
                                        break;
                                    }
                                case FxDoorOperationCancelReasons.NoTagScanUserOptOut:
                                    {
                                        mTagScanUserOptOut = true;
                                        // An opt-out marks the current tool and every queued tool
                                        // as scanned, so none of them is prompted again.
                                        mCurrentReturnSelection.ActivateStatus(ToolStatuses.TagScanCompleteAtDevice,
                                            mInfo.CurrentEmployee);

                                        foreach(var t in mReturnSelectionQueue.ToList())
                                        {
                                            // This flag means all rest can be safely considered not required to tag scan
                                            t.ActivateStatus(ToolStatuses.TagScanCompleteAtDevice,
                                                mInfo.CurrentEmployee);
                                        }
                                        break;
                                    }
                            }

                            // HardCancel stops the picker's own callback from also calling
                            // NextTask, which would advance the chain twice.
                            selectVM.HardCancel();  //Also closes any sub VMs - keeps sub callback from executing
                            NextTask(); // The series of callback states has begun here so we need to force the task state machine forward
                        };
                        selectVM.Launch();
                        // Return here because NextTask will come from one of the callbacks above,
                        // not from the fall-through below.
                        return;
                    }
                }
            }
            NextTask();
        }

        private void HandleToolReturn()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolReturnStateManager_HandleToolReturn, mInfo, () =>
            {
                if (mCurrentReturnSelection != null)
                {
                    Log.Write(
                        $"Returning tool id {mCurrentReturnSelection.Id} to door {mCurrentReturnSelection.CompartmentInfo?.CompartmentNumber}: {mCurrentReturnSelection.DisplayName}");
                    // The tool is marked returned before the commit so the list and UI reflect it;
                    // the commit process then persists the whole list, not just this tool.
                    mCurrentReturnSelection.Return(); //setting here for purposes of UI updating; this flow will be aborted if force confirm is enabled
                    // Children follow the parent's change here, before the list snapshot below is
                    // taken, so the commit includes them.
                    mToolList.HandleChildrenWhenParentChanges(mCurrentReturnSelection);
                    // The plain bin return is used when status was already confirmed before the
                    // door opened; otherwise the status screen runs while the door is open.
                    var returnFunc = mForceStatusConfirmPriorToDoorOpen
                        ? new Func<ConditionInfo>(ReturnToolToBin)
                        : new Func<ConditionInfo>(ReturnToolToBinWithStatusScreen);
                    // The full local list is passed and the commit works out what changed; earlier
                    // returns were already committed and their updates are held in mUpdateList for
                    // the summary.
                    new ToolControlGUI.ToolCrib.ToolCribTransactionCommitProcess(
                            // Currently just selected tool, without those selected previously in earlier iteration; The prior update list is transferred to the summary screen
                            mToolList.Tools.ToList(),  //See mToolList update comment below...
                            new List<IToolDisplay>(),
                            mInfo,
                            mInfo.DeviceLocation.Id,
                            mInfo.SessionEmployee,
                            mInfo.DeviceConfig,
                            returnFunc)
                        .Start(OnTransactionProcessCompleted);
                }
                else
                {
                    NextTask();
                }
            },
            () =>
            {
                mCurrentReturnSelection = null;
                NextTask();
            });
        }

        protected virtual void CommitProcessResultsSpecificProcessing(CommitProcessResults results) { }

        /// <summary>
        /// Runs as the commit's completion callback. The subclass hook runs first, before the tool
        /// list is reloaded.
        /// </summary>
        private void OnTransactionProcessCompleted(CommitProcessResults results)
        {
            CommitProcessResultsSpecificProcessing(results);
            Log.Write($"Transaction complete, result = {results?.Result}");
            
            if (results?.UpdateList != null)
            {
                mUpdateList.AddRange(results.UpdateList);
                // The receipt only lists tools whose commit produced an update list; a commit with
                // no update list leaves the tool off the receipt.
                mReturnedTools.Add(mCurrentReturnSelection);
            }

            // Tool counts are cached and a database write does not refresh that cache, so the list
            // must be reloaded after every commit or the next transaction works from stale
            // quantities.
            mToolList.ReloadAllChangedTools();  //Updated toolrequestlist because a some inventory quantity was changed successfully - this is required because the tool counts are cached - updating inventory to the database does NOT invalidate the tool cache - subsequently used cached tool data could cause failures in the next transactions.
            
            // Any non-Success result, including a null result, is treated as a cancel: the remaining
            // tasks are replaced so the session jumps straight to the summary and cleanup and ends
            // with that result.
            if (results?.Result?.Condition != ConditionCodes.Success) //cancel of some form
            {
                Log.Write($"User cancelled transaction, altering task list to clean up and show summary");
                AlterTaskList(new List<Action>
                {
                    ShowSummary,
                    CleanUp,
                    () => NextTask(results?.Result)
                });
            }

            NextTask();
        }

        /// <summary>
        /// The status screen is launched first; the hardware-specific part then opens the
        /// compartment and waits, and the screen's accept callback advances the chain.
        /// </summary>
        private ConditionInfo ReturnToolToBinWithStatusScreen()
        {
            var compartmentAddress = mCurrentReturnSelection.CompartmentInfo.CompartmentNumber;
            
            var userErrorCodes = GetReturnToolToBinWithStatusScreenSupportedUserErrors(compartmentAddress);
            mDiagnosticsHandler = new FxUserErrorReportingVM(mInfo, userErrorCodes);

            // Flex hub compartments use the localized door text; other compartment numbers use
            // their formatted string instead.
            var headerText = WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress)
                ? string.Format(LocalizedText.GUIStrings.ReturnPendingForDoorX, compartmentAddress)
                : "*Return pending " + WcfCompartment.CompartmentNumberToString(compartmentAddress);
            
            var statusScreen = new ToolConfirmAndStatusChangeVM(mCurrentReturnSelection,
                    mInfo, mToolDisplayCache, mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                    (td, accept) =>
                    {
                        if (accept == false)
                        {
                            mCurrentReturnSelection = null;
                        }
                        NextTask();
                    }, 0, 
                    primaryInstructionsOverride: headerText,
                    secondaryInstructionsOverride: LocalizedText.GUIStrings.SetStatusIfNeeded + "\n" +
                    LocalizedText.GUIStrings.ReturnToolAndCloseDoor,
                    enableStandardResponse: false,
                    diagnosticsCallback: mDiagnosticsHandler.ShowUserErrorReportingOptions,
                    cancelCallback: () => mDiagnosticsHandler.UserError = FxDoorOperationCancelReasons.NoToolTagScanned);
            statusScreen.Launch();

            return ReturnToolToBinWithStatusScreenHwSpecific(compartmentAddress, statusScreen);
        }

        protected abstract ConditionInfo ReturnToolToBin();

        protected abstract ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress,
            ToolConfirmAndStatusChangeVM statusConfirmVM);

        protected abstract List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(
            int compartmentNumber);

        #region CheckForAdditionalTools Start
        /// <summary>
        /// Decides whether to loop back for another tool or finish. Every path, including an
        /// exception, ends in exactly one NextTask call from the finally block.
        /// </summary>
        private void CheckForAdditionalTools()
        {
            try
            {
                if (mCurrentReturnSelection != null || mReturnSelectionQueue?.Count > 0)
                {
                    // The queue is checked whether or not the current tool was returned. After a
                    // cancel, the loop still continues with the queue if the cancel cleared the
                    // current selection.
                    if (mReturnSelectionQueue?.Count > 0)
                    {
                        // Move onto the next item to return in the queue
                        AlterTaskList(MakeTaskList());
                        return;
                    }
                }

                // Exit if all items are returned or no more items can be returned
                if ((mCurrentReturnSelection == null) || mAllowMultiSelectReturn || mPreselectedReturnList != null ||
                    GetListOfIssuedToolCandidatesForReturn().Count == 0)
                {
                    AlterTaskList(new List<Action>
                    {
                        ShowSummary,
                        CleanUp
                    });
                    return;
                }

                //Multiselect not supported, but there are more tools returnable, try once again to return next...
                AlterTaskList(MakeTaskList());
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                AlterTaskList(new List<Action>
                {
                    ShowSummary,
                    CleanUp,
                });
            }
            finally
            {
                NextTask();
            }
        }
        
        #endregion
        #region CleanUp Start
        private void CleanUp()
        {
            try
            {
                // Disposing the tool list ends its delayed commit tracking; a failure is only
                // logged so the chain still completes.
                mToolList.Dispose();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
            finally
            {
                NextTask();
            }
        }
        #endregion

        /// <summary>
        /// Runs when a tag is scanned at the summary. Returns true only when the scan restarts the
        /// return with that tool; the lock keeps two scans from restarting the task list at the
        /// same time.
        /// </summary>
        private bool HandleSummaryScan(UserScanData scanData)
        {
            lock (mScanLock)
            {
                if (scanData is BarCodeScanData<ToolDisplay> barCodeScanData)
                {
                    var ticketData = barCodeScanData.Item;

                    // Check for a valid tool, a sane location, and one which is issued, note, the summary can still be invoked when no tool selected!
                    if (ticketData != null &&
                        ticketData.ToolInfo.DeviceLocationID == mInfo.DeviceLocation.Id &&
                        ticketData.CompartmentInfo != null &&
                        ticketData.IsIssued)
                    {
                        var handle = false;

                        if (ticketData.IsIssuedForEmployee(mInfo.CurrentEmployee.Id))
                        {
                            handle = true;
                        }
                        else if (mInfo.CurrentEmployeePermissionsAtDevice[(int)Permissions.ToolReturnDeviceOtherUserToolDrop])
                        {
                            handle = true;
                            mInfo.EventManager.GetEvent<SoundRequestEvent>()
                                .Publish(new SoundInfo(SoundFiles.ToolRequestAccepted,
                                    string.Format(LocalizedText.GUIStrings.ReturningForUserX,
                                        ticketData.IssuedTool.Employee.DisplayName)));
                        }
                        else
                        {
                            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(
                                SoundFiles.ToolRequestAccepted,
                                string.Format(LocalizedText.GUIStrings.NoPermissionToReturnForUserX,
                                    ticketData.IssuedTool.Employee.DisplayName)));
                        }

                        if (handle)
                        {
                            // The full task list is queued again with the scanned tool as the only
                            // preselected item, so the next pass returns it without showing the
                            // picker.
                            AlterTaskList(MakeTaskList());
                            mPreselectedReturnList = new List<ToolDisplay> {ticketData};
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        
        #region ShowSummary

        private void ShowSummary()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolReturnStateManager_ShowSummary, mInfo, () =>
            {
                try
                {
                    Action printReceiptCallback = null;
                    // The print option is offered only when a supported printer is found.
                    if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out var printerName))
                    {
                        printReceiptCallback = () => PrintToolReturnReceipt(printerName);
                    }

                    Func<UserScanData, bool> scanCallback = null;
                    if (mAllowSummaryScan)
                    {
                        scanCallback = HandleSummaryScan;
                    }

                    // Counts the tools still issued to this user, leaving out tools managed out of
                    // box, so the summary can show whether anything is still owed.
                    var toolsIssuedToSelf =
                        mToolList.Tools.Count(t => t.IsIssuedForEmployee(mInfo.CurrentEmployee.Id) && t.IsManagedOutOfBox == false);
                    string userStatusText;
                    Brush userStatusBackground;
                    if (toolsIssuedToSelf == 0)
                    {
                        userStatusText = $"✓ {LocalizedText.GUIStrings.NoToolsIssuedToYou}";
                        userStatusBackground = (Brush) Application.Current.FindResource("StdOkayBrush");
                    }
                    else
                    {
                        userStatusText =
                            $"🔧 {toolsIssuedToSelf} {LocalizedText.GUIStrings.TotalIssuedToYou}";
                        if (mAllowSummaryScan)
                        {
                            userStatusText += $"\n{LocalizedText.GUIStrings.ScanTagToContinueReturn}";
                        }

                        userStatusBackground = (Brush) Application.Current.FindResource("StdWarningBrush");
                    }
                    
                    // The finish action will be provided by this wait method!
                    LaunchSummaryScreenAndWait(x => ToolControlGUI.Shared.Devices.SessionSummaryFactory
                        .CreateToolIssueSessionSummaryVM(
                            mUpdateList,
                            mInfo, 
                            new List<IToolDisplay>(),
                            5, x.ContinueDelivery, printReceiptCallback, x.PostRetrieveComplete,
                            scanCallback: scanCallback,
                            customText: userStatusText,
                            customTextBackground: userStatusBackground));
                }
                finally
                {
                    NextTask();
                }
            }, null);
        }
        #endregion
        #region PrintToolReturnReceipt start


        private void PrintToolReturnReceipt(string printerName)
        {
            // The display strings are read before the print call; any of them may be null.
            var employeeDisplayString = mInfo.CurrentEmployee?.DisplayName;
            var locationDisplayString = mInfo.CurrentLocation?.DisplayName;
            var workLocationDisplayString = mInfo.EventInfo?.WorkLocationDisplayString;

            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.AbstractToolReturnStateManager_PrintToolReturnReceipt, mInfo,
                () =>
                {
                    new ReceiptMakerGeneric().PrintPortalReceipt(mInfo,
                        LocalizedText.GUIStrings.ReceiptGenericHeader,
                        printerName,
                        mToolDisplayCache.PrimaryHeaderGetter(),
                        null,
                        mReturnedTools,
                        employeeDisplayString,
                        locationDisplayString,
                        workLocationDisplayString);
                });
        }
        #endregion

        /// <summary>
        /// With a target employee, only that employee's issued tools are offered; otherwise any
        /// issued tool with a compartment can be returned. Tools without a compartment cannot be
        /// offered because there is no door to open.
        /// </summary>
        private List<ToolDisplay> GetListOfIssuedToolCandidatesForReturn()
        {
            return mTargetEmployee != null
                ? mToolList.Tools.Where(t =>
                        (t.CompartmentInfo != null) && (t.IsIssuedForEmployee(mTargetEmployee.Id)))
                    .ToList()
                : mToolList.Tools
                    .Where(t =>
                        (t.CompartmentInfo != null) &&
                        (t.IsIssued)) // The user can return IM's back and OOB items set as issued
                    .ToList();
        }

        /// <summary>
        /// Queues the tools and takes the first one as the current selection. A null or empty list
        /// leaves no current tool, so the later steps skip the return.
        /// </summary>
        private void BackgroundTaskToolReturn(List<ToolDisplay> toolsToReturn)
        {
            if (toolsToReturn?.Count > 0)
            {
                // Return tools requiring a tag scan first, then the rest ordered by compartment number
                    var filteredAndOrdered = toolsToReturn
                    .OrderByDescending(t => mForceReturnTagScan && t.ToolInfo.Tag != null)
                    .ThenBy(t => t.CompartmentInfo.CompartmentNumber)
                    .ToList();
                Log.Write(string.Join("\n", filteredAndOrdered.Select(ot => $"{mForceReturnTagScan && ot.ToolInfo.Tag != null}/{ot.CompartmentInfo.CompartmentNumber}")));
                Log.Flush();
                mReturnSelectionQueue = new Queue<ToolDisplay>(filteredAndOrdered);
                mCurrentReturnSelection = mReturnSelectionQueue.Dequeue();
            }
            else
            {
                Log.Write("No tools selected for return");
                mCurrentReturnSelection = null;
            }
        }
    }
}
