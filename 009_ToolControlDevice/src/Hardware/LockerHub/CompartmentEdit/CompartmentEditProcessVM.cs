/*
 * Runs a step-by-step edit of one locker compartment. The user picks a compartment, its stored
 * record and any tool in it are loaded, and an operation is chosen. Any tool still in it is
 * removed and issued, and a new tool may be chosen and loaded. The compartment record is then
 * saved and a summary shown. Each step is an entry in the list from MakeTaskList and passes
 * control on by calling NextTask, often from a selector or overlay callback; a ConditionInfo
 * passed to NextTask carries a cancel, retry or other result. The steps share state only through
 * the fields below, so later steps act on what earlier steps set.
 */
using Common;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.LockerHub;
using ToolControlGUI;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit

{
    /// <summary>
    /// Workflow view model whose fields are written by earlier tasks and read by later ones;
    /// subclasses can replace the virtual steps and the candidate list.
    /// </summary>
    public class CompartmentEditProcessVM : AbstractToolReturnWorkFlow
    {
        /// <summary>
        /// Set from the address selection; -1 means no compartment record exists, and 0 makes the
        /// tool prompt use a generic text instead of a numbered one.
        /// </summary>
        protected int mCompartmentAddress;
        /// <summary>
        /// True when the chosen operation puts a new tool in the compartment. It is cleared when
        /// the new type holds no tools, the user leaves the compartment empty, the tool is not
        /// present at load, or returning the tool fails. UpdateCompartment uses it to choose
        /// between returning and issuing the new tool, and the summary uses it to show the Returned
        /// block.
        /// </summary>
        protected bool mNewInventoryBeingLoaded = false;
        /// <summary>
        /// Counted by the summary; set only after the old tool's issue transaction succeeds and
        /// cleared again only by a restart from the summary.
        /// </summary>
        protected bool mOldInventoryWasIssued = false;
        protected bool mNewInventoryWasIssued = false;
        /// <summary>
        /// Makes GetCompartmentUpdate build a delete update instead of saving the edited record.
        /// </summary>
        protected bool mDeletingCompartment = false;
        /// <summary>
        /// Only read here: passed unchanged to the operation selector.
        /// </summary>
        protected bool mToolSelectedInsteadOfCompartment  = false;
        /// <summary>
        /// Set only by OnCompartmentOperationSelected; when the operation step is skipped for a
        /// missing compartment it keeps its earlier value.
        /// </summary>
        protected CompartmentTypes mNewCompartmentType;
        protected ToolDisplay mNewInventory = null;
        /// <summary>
        /// Comes from the address selection and is handed to the operation selector.
        /// </summary>
        protected bool mValidToChangeToDropOff = false;
        protected ToolDisplay mOldInventory = null;
        /// <summary>
        /// Null when the address is -1. Otherwise it is loaded from the database and later edited
        /// in place by GetCompartmentUpdate.
        /// </summary>
        protected WcfCompartment mExistingCompartment = null;

        /// <summary>
        /// Invoked with null when the workflow completes; may itself be null.
        /// </summary>
        private readonly Action<object> mCallback;
        protected readonly ICompartmentAddressSelector mCompartmentAddressSelector;
        private readonly ICompartmentOperationSelector mCompartmentOperationSelector;
        private readonly ICompartmentInventoryOpsFactory mCompartmentInventoryOpsFactory;
        /// <summary>
        /// When true, Go Back from the operation selector cancels the whole workflow instead of
        /// starting over, because there is no address choice to go back to.
        /// </summary>
        protected readonly bool mAddressWasPreSelected;

        protected bool mAllowProcessRestartAtSummary = true;

        /// <summary>
        /// Both selectors can be injected; when they are not, defaults are built and the
        /// pre-selected address goes to the default address selector. The inventory operations
        /// factory is always built here and cannot be injected.
        /// </summary>
        public CompartmentEditProcessVM(IDeviceInfo info, ToolDisplayCache toolDisplayCache, Action<object> callback, int? preSelectedCompartmentAddress = null, bool allowProcessRestartAtSummary = true, ICompartmentAddressSelector compartmentAddressSelector = null, ICompartmentOperationSelector compartmentOperationSelector = null) : base(info)
        {
            mCallback = callback;
            mAllowProcessRestartAtSummary = allowProcessRestartAtSummary;
            mAddressWasPreSelected = preSelectedCompartmentAddress != null;
            mCompartmentAddressSelector = compartmentAddressSelector ?? new CompartmentEditAddressSelector(info, preSelectedCompartmentAddress);
            mCompartmentOperationSelector = compartmentOperationSelector ?? new CompartmentOperationSelectorStandardEdit(info);
            mCompartmentInventoryOpsFactory = new CompartmentInventoryOpsFactory(info, toolDisplayCache);
        }

        /// <summary>
        /// The base completion runs first, then the caller is notified.
        /// </summary>
        protected override void OnWorkFlowCompleted()
        {
            base.OnWorkFlowCompleted();
            mCallback?.Invoke(null);
        }

        /// <summary>
        /// The order matters. Existing inventory must be issued before new contents are chosen, and
        /// the compartment record is saved only after any new tool has been physically loaded. The
        /// per-run selections are cleared just before the summary, so a restart from the summary
        /// begins with no old or new tool carried over; the issued flags the summary reports are
        /// cleared by that restart.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            // Also used to rebuild the task list through AlterTaskList whenever the run starts
            // over: after an in-process warning, on Go Back, or from the summary.
            return new List<Action>()
            {
                SelectTargetCompartment,
                LoadInfoForExistingCompartment,
                SelectCompartmentOperation,
                IssueExistingInventoryIfRequired,
                SelectNewInventoryContents,
                LoadNewInventoryIfRequired,
                UpdateCompartment,
                ResetUserSelections,
                FinalUserFeedback,
            };
        }

        /// <summary>
        /// The loading flag is left set, so the summary can still report a returned tool.
        /// </summary>
        protected virtual void ResetUserSelections()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_ResetUserSelections_100, mInfo, () =>
            {
                mOldInventory = null;
                mNewInventory = null;
                NextTask();
            }, GeneralTaskLaunchErrorHandler);
        }
        /// <summary>
        /// Does not call NextTask itself; the workflow waits until the selector reports back
        /// through OnCompartmentSelectionComplete.
        /// </summary>
        protected virtual void SelectTargetCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_SelectTargetCompartment_100, mInfo, () =>
            {
                mCompartmentAddressSelector.Start(OnCompartmentSelectionComplete);
            }, GeneralTaskLaunchErrorHandler);
        }


        /// <summary>
        /// Passes the selector's own result to NextTask, so a cancel or other condition raised
        /// during selection reaches the workflow.
        /// </summary>
        private void OnCompartmentSelectionComplete(CompartmentAddressSelection data)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_OnCompartmentSelectionComplete_100, mInfo, () =>
            {
                mCompartmentAddress = data.SelectedCompartmentNumber;
                mValidToChangeToDropOff = data.ValidToChangeToDropoff;
                NextTask(data.Result);
            }, GeneralTaskLaunchErrorHandler);
        }
        /// <summary>
        /// Loads the stored compartment and the tool it holds, then, for types that support tools
        /// in process, asks the service whether one is headed for this compartment.
        /// </summary>
        private void LoadInfoForExistingCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_LoadTargetCompartmentInformation_100,
                mInfo, () =>
            {
                if (mCompartmentAddress == -1) //no compartment existed, don't need to load anything
                {
                    mExistingCompartment = null;
                    mOldInventory = null;
                    NextTask();
                    return;
                }

                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    mExistingCompartment = new WcfCompartmentGetter(conn).GetByDeviceLocationAndCompartmentNumber(mInfo.DeviceLocation.Id, mCompartmentAddress);
                    // An address other than -1 must have a stored record; a missing record is
                    // raised as a data issue instead of being treated as a new compartment.
                    if (mExistingCompartment == null)
                    {
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.DataIssue, ConditionLocations.CompartmentEditProcessVM_LoadTargetCompartmentInformation_100, $"No compartment found for door {mCompartmentAddress}"));
                    }

                    if (mExistingCompartment.ToolID != null)
                    {
                        mOldInventory = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).GetByPrimaryKey(mExistingCompartment.ToolID.Value);
                    }
                    else
                    {
                        mOldInventory = null;
                    }
                }

                // Only compartment types that support tools in process need the service query; all
                // others continue straight away.
                if (mExistingCompartment.Type.SupportsToolsInProcess())
                {
                    new PleaseWaitVM(() =>
                    {
                        bool compartmentHasDropOffTool = false;
                        LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.CompartmentEditProcessVM_LoadInfoForExistingCompartment_120, () =>
                        {
                            // Lists tools in process whose source or destination is this device
                            // location, and matches them to this compartment by address.
                            if (mInfo.ServiceInterface.ToolsInProcessFilterByLocationIdOrDestLocationId(mInfo.DeviceLocation.Id).Any(tip => tip.Compartment == mCompartmentAddress))
                            {
                                compartmentHasDropOffTool = true;
                            }
                        }, true);

                        if (compartmentHasDropOffTool)
                        {
                            // If a tool is on its way to this compartment, the user either chooses
                            // a different compartment, which starts the run over, or cancels.
                            new DialogOverlayVM(GUIStrings.SelectedCompartmentContainsInProcessTool, mInfo, r =>
                            {
                                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_LoadInfoForExistingCompartment_140, mInfo, () =>
                                {
                                    if (r)
                                    {
                                        // Rebuilds the task list before advancing, the same
                                        // pattern used for Go Back and the summary restart.
                                        AlterTaskList(MakeTaskList());
                                        NextTask();
                                    }
                                    else
                                    {
                                        NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentEditProcessVM_SelectCompartmentOperation_130));
                                    }
                                }, GeneralTaskLaunchErrorHandler);
                            }, GUIStrings.SelectNewValue, GUIStrings.Cancel, 0).Launch();
                        }
                        else
                        {
                            NextTask();
                        }
                    }, GUIStrings.Downloading, mInfo, ConditionLocations.CompartmentEditProcessVM_LoadInfoForExistingCompartment_120,
                    null,
                    false,
                    () =>
                    {
                        // This last callback passed to the overlay reports TryAgain to the
                        // workflow instead of continuing.
                        NextTask(new ConditionInfo(ConditionCodes.TryAgain, ConditionLocations.CompartmentEditProcessVM_LoadInfoForExistingCompartment_120));
                    }).Launch();
                }
                else
                {
                    NextTask();
                }
            }, GeneralTaskLaunchErrorHandler);
        }
        /// <summary>
        /// With no stored compartment there is nothing to choose, so the loading and deleting flags
        /// are cleared and the step is skipped.
        /// </summary>
        protected virtual void SelectCompartmentOperation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_SelectCompartmentOperation_150,mInfo, () =>
            {
                if (mExistingCompartment == null) //just add it
                {
                    mNewInventoryBeingLoaded = false;
                    mDeletingCompartment = false;
                    NextTask();
                    return;
                }
                mCompartmentOperationSelector.Start(mExistingCompartment, mOldInventory, mNewInventory, mValidToChangeToDropOff, mToolSelectedInsteadOfCompartment, OnCompartmentOperationSelected);
            }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Go Back either cancels (address given by the caller) or rebuilds the task list to start
        /// over; any other result stores the choices and forwards the selector's result.
        /// </summary>
        private void OnCompartmentOperationSelected(CompartmentOperationSelection selection)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_OnCompartmentOperationSelected_150, mInfo, () =>
           {
               if (selection.Result?.Condition == ConditionCodes.GoBack)
               {
                   if (mAddressWasPreSelected)
                   {
                       Log.Write("Treating result as cancel since address was pre-selected");
                       NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentEditProcessVM_OnCompartmentOperationSelected_150));
                   }
                   else
                   {
                       Log.Write("User selected cancel for operation, resetting task list to start over.");
                       AlterTaskList(MakeTaskList());
                       NextTask();
                   }
               }
               else
               {
                   mNewCompartmentType = selection.NewCompartmentType;
                   mNewInventoryBeingLoaded = selection.NewInventoryBeingLoaded;
                   mDeletingCompartment = selection.DeletingCompartment;
                   NextTask(selection.Result);
               }
           }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Skipped when the compartment has no tool or its tool is already issued; otherwise the
        /// tool is physically removed, and its issue is recorded in
        /// OnInventoryPhysicalIssueComplete.
        /// </summary>
        private void IssueExistingInventoryIfRequired()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_IssueExistingInventoryIfRequired_100,mInfo, () =>
            {
                if (mOldInventory == null || mOldInventory.IsIssued)
                {
                    mOldInventoryWasIssued = false;
                    NextTask();
                    return;
                }

                mCompartmentInventoryOpsFactory.CreateInventoryRemover(mCompartmentAddress, mOldInventory).Start(OnInventoryPhysicalIssueComplete, true);
            }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Only ProcessCancelled stops here; any other condition still records the issue and is
        /// then forwarded by CompleteIssueTransaction.
        /// </summary>
        protected void OnInventoryPhysicalIssueComplete(ConditionInfo result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_OnInventoryPhysicalIssueComplete_100, mInfo, () =>
            {
                if(result?.Condition == ConditionCodes.ProcessCancelled)
                {
                    NextTask(result);
                }
                else
                {
                    CompleteIssueTransaction(result.Condition);
                }


            }, GeneralTaskLaunchErrorHandler);
        }


        /// <summary>
        /// Issues the removed tool to the current employee and applies the change locally. Only
        /// then does it set the issued flag and forward the removal result. On an exception it logs
        /// and shows an error overlay, and after that forwards the same result with the flag unset,
        /// so the summary does not count the tool.
        /// </summary>
        protected void CompleteIssueTransaction(ConditionCodes result)
        {
            try
            {
                mOldInventory.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true);
                var wcfChange = mOldInventory.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);
                new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>() { wcfChange }, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(
                    mInfo.CurrentEmployee.Id,
                    mInfo.EventManager,
                    mInfo.DbConnectionString);
                mOldInventoryWasIssued = true;
                NextTask(new ConditionInfo(result, ConditionLocations.CompartmentEditProcessVM_IssueExistingInventoryIfRequired_100));
            }
            catch (Exception e)
            {
                Log.Write(e);
                new ErrorMessageOverlayVM(
                    new ConditionInfo(ConditionCodes.DatabaseIssue, ConditionLocations.CompartmentEditProcessVM_IssueExistingInventoryIfRequired_100, GUIStrings.FailedToIssueRemovedTool),
                    mInfo, () =>
                    {
                        NextTask(new ConditionInfo(result, ConditionLocations.CompartmentEditProcessVM_IssueExistingInventoryIfRequired_100));
                    }).Launch();
            }
        }

        /// <summary>
        /// Skipped, with the new tool cleared, when the new type cannot hold tools or no tool is
        /// being loaded; otherwise the user picks one tool from the candidates.
        /// </summary>
        protected virtual void SelectNewInventoryContents()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_SelectNewInventoryContents_100, mInfo, () =>
            {
                if (!mNewCompartmentType.SupportsToolInventory() || !mNewInventoryBeingLoaded)
                {
                    mNewInventoryBeingLoaded = false;
                    mNewInventory = null;
                    NextTask();
                    return;
                }
                List<ToolDisplay> possibleInventory;
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    // The compartment number decides which issue-behaviour check applies to the
                    // candidates.
                    possibleInventory = GetNewInventoryCandidates(conn, WcfCompartment.IsCompartmentNumberFlexHub(mCompartmentAddress));
                }
                new ToolSingleSelectVM(
                    mCompartmentAddress == 0 ? GUIStrings.SelectItemToAssign : String.Format(GUIStrings.SelectCompartmentInventoryPrompt, mCompartmentAddress), mInfo, possibleInventory, t =>
                    {
                        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_SelectNewInventoryContents_120, mInfo, () =>
                        {
                            mNewInventory = t;
                            // Choosing nothing is not taken as a cancel; the user is asked whether
                            // to leave the compartment empty.
                            if (t == null)
                            {
                                HandleNoInventorySelection();
                            }
                            else
                            {
                                NextTask();
                            }
                        }, null);
                    }).Launch();
            }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Keeps active tools not yet assigned to a compartment and not in a kit, whose issue
        /// behaviour fits the compartment kind. For a hub compartment, a tool valid only in rotary
        /// tambour bins is dropped; for any other compartment, one valid only in hub compartments
        /// is dropped.
        /// </summary>
        protected virtual List<ToolDisplay> GetNewInventoryCandidates(DbConnection dbConnection, bool isLockerHubCompartment)
        {
            return new ToolDisplayGetter(dbConnection, mInfo.UserDefinedFieldCache)
                .FilterByActiveNotAssignedToCompartment()
                .Where(tc => (isLockerHubCompartment && tc.MasterTool.IssueBehavior.ValidInLockerHubCompartment()
                || !isLockerHubCompartment && tc.MasterTool.IssueBehavior.ValidInRotaryTambourBin())
                && !tc.IsInKit
                )
                .ToList();
        }

        /// <summary>
        /// Leave Empty clears the new tool and continues, so UpdateCompartment saves the
        /// compartment with no tool ID; Cancel ends the workflow with ProcessCancelled.
        /// </summary>
        protected virtual void HandleNoInventorySelection()
        {
            new DialogOverlayVM(GUIStrings.LeaveEmptyCompartment, mInfo, x =>
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_HandleNoInventorySelection_100, mInfo, () =>
                {
                    if (x)
                    {
                        mNewInventoryBeingLoaded = false;
                        mNewInventory = null;
                        NextTask();
                    }
                    else
                    {
                        NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentEditProcessVM_HandleNoInventorySelection_150));
                    }
                }, GeneralTaskLaunchErrorHandler);
            }, GUIStrings.LeaveEmpty, GUIStrings.Cancel, 15).Launch();
        }

        private void LoadNewInventoryIfRequired()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_LoadNewInventoryIfRequired_100, mInfo, () =>
            {
                // Nothing is loaded unless a load was chosen and a tool was actually picked.
                if (!mNewInventoryBeingLoaded || mNewInventory == null)
                {
                    Log.Write("Skipping load of new inventory");
                    NextTask();
                    return;
                }

                mCompartmentInventoryOpsFactory.CreateInventoryLoader(mCompartmentAddress, mNewInventory).Start(OnNewInventoryLoadComplete, true);
            }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// A tool that is not present does not fail the run. The loading flag is cleared but the
        /// chosen tool is kept, so UpdateCompartment still writes its ID to the compartment and,
        /// since it is not issued, issues it to the current employee.
        /// </summary>
        protected void OnNewInventoryLoadComplete(ConditionInfo result)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.CompartmentEditProcessVM_OnNewInventoryLoadComplete_100, mInfo, () =>
            {
                if (result.Condition == ConditionCodes.ToolNotPresent)
                {
                    mNewInventoryBeingLoaded = false;
                    NextTask();
                }
                else
                {
                    NextTask(result);
                }
            }, GeneralTaskLaunchErrorHandler);
        }

        /// <summary>
        /// Saves the compartment and then corrects the new tool's issued state. The success flag
        /// ensures NextTask is called only once, whether by the no-record branch, the failure
        /// handler or the end of this method.
        /// </summary>
        private void UpdateCompartment()
        {
            bool success = false;
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_150, mInfo, () =>
            {
                // No stored compartment means no record to update here; success stays false, so
                // the method returns right after this.
                if (mExistingCompartment == null)//just add it
                {
                    NextTask();
                    return;
                }

                var wcfCompartmentUpdate = GetCompartmentUpdate();
                new CompartmentGuiUpdater(new List<WcfCompartmentUpdate>() { wcfCompartmentUpdate }, mInfo.EventInfo).Execute(
                    currentEmployeeId: mInfo.CurrentEmployee.Id,
                    eventManager: mInfo.EventManager,
                    dbConnectionString: mInfo.DbConnectionString);
                // Reached only if the update ran without throwing, which lets the issued-state
                // step below run.
                success = true;
            }, () =>
            {
                // Handler for a failed save: if a new tool was loaded, the door is opened again so
                // it can be taken out, and the run does not continue past the failed save.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_170, mInfo, () =>
                {
                    if (!mNewInventoryBeingLoaded || mNewInventory == null)
                    {
                        Log.Write("Tool was not loaded so no need to reopen door");
                        NextTask();
                        return;
                    }
                    mCompartmentInventoryOpsFactory.CreateInventoryRemover(mCompartmentAddress, mNewInventory).Start(r =>
                    {
                        if (r.Condition == ConditionCodes.Success)
                        {
                            // A successful removal still ends the run as cancelled, because the
                            // compartment record was not saved.
                            r.Condition = ConditionCodes.ProcessCancelled;
                        }
                        NextTask(new ConditionInfo(r.Condition, ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_150));

                    }, false);
                }, GeneralTaskLaunchErrorHandler);
            });
            if (!success)
            {
                return;
            }

            //Update issue status
            if (mNewInventory != null)
            {
                // Two cases change the new tool's state. If it was loaded but is marked issued, it
                // is returned. If it was not loaded, as after ToolNotPresent, and is not issued,
                // it is issued to the current employee. Any other combination is left as it is.
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_160, mInfo, () =>
                {
                    try
                    {
                        if (mNewInventoryBeingLoaded && mNewInventory.IsIssued)
                        {
                            try
                            {
                                //unissue
                                mNewInventory.Return();

                                //Update GUI
                                var wcfChange = mNewInventory.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);
                                new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>() { wcfChange }, mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(
                                    mInfo.CurrentEmployee.Id,
                                    mInfo.EventManager,
                                    mInfo.DbConnectionString);
                            }
                            catch
                            {
                                // If the return fails, the summary must not show a Returned block,
                                // so the flag is cleared before rethrowing.
                                mNewInventoryBeingLoaded = false;
                                throw;
                            }
                        }
                        else if (!mNewInventoryBeingLoaded && !mNewInventory.IsIssued)
                        {
                            //Issue the tool
                            mNewInventory.IssueOne(mInfo.CurrentEmployee, mInfo.EventInfo, true);

                            //Update GUI
                            var wcfChange = mNewInventory.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);
                            new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate>() { wcfChange }, mInfo.EventInfo,
                                mInfo.UserDefinedFieldCache).Execute(
                                mInfo.CurrentEmployee.Id,
                                mInfo.EventManager,
                                mInfo.DbConnectionString);

                            mNewInventoryWasIssued = true;
                        }
                    }
                    catch (ToolControlException e)
                    {
                        // Keeps the original condition but adds that the tool's issued state may
                        // need manual correction, because the compartment save has already
                        // succeeded.
                        e.Condition.Details = $"Failed to update the tool's issued status. It may need to be manually corrected. " + e.Condition.Details;
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new ToolControlException(
                            new ConditionInfo(ConditionCodes.DatabaseIssue, ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_160, $"Failed to update the tool's issued status. It may need to be manually corrected."),
                            e);
                    }
                }, null);
            }

            NextTask();
        }

        /// <summary>
        /// The delete path requires the chosen type to allow deletion and sends a record made from
        /// the existing ID, the existing type and the address. The edit path changes the loaded
        /// record itself: it sets the new type and the new tool's ID, or null, which clears the
        /// tool, for example after Leave Empty.
        /// </summary>
        protected virtual WcfCompartmentUpdate GetCompartmentUpdate()
        {
            if (mDeletingCompartment)
            {
                if (mNewCompartmentType.SupportsCompartmentDelete() == false)
                {
                    throw  new ToolControlException(new ConditionInfo(ConditionCodes.InvalidOperation, ConditionLocations.CompartmentEditProcessVM_UpdateCompartment_190,
                        $"Cannot delete {mNewCompartmentType} type compartment in edit operation"));
                }
                return new WcfCompartmentUpdate(
                    new WcfCompartment(mExistingCompartment.ID, mInfo.DeviceLocation.Id, mExistingCompartment.Type, mCompartmentAddress),
                    true);
            }
            else
            {
                mExistingCompartment.Type = mNewCompartmentType;
                mExistingCompartment.ToolID = mNewInventory?.Id;
                return new WcfCompartmentUpdate(mExistingCompartment, false);
            }
        }
        /// <summary>
        /// The Changed block always counts 1 and Returned appears only while the loading flag is
        /// set. Issued counts both flags: an issued old tool plus a new tool that was not present
        /// gives 2.
        /// </summary>
        protected virtual void FinalUserFeedback()
        {
            LaunchSummaryScreenAndWait(x => 
            {
                var summaryBlocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();
                summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                    GUIStrings.Changed,
                    SoundFiles.Logout_5_sec, SoundFiles.Logout_2_sec, 1, null, null, null, "Changed {0}"));

                if (mNewInventoryBeingLoaded)
                {
                    summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                        GUIStrings.Returned,
                        SoundFiles.EquipmentTransactionScreen_Returned_Closeout, SoundFiles.EquipmentTransactionScreen_Returned_Tool, 1));
                }

                if (mOldInventoryWasIssued || mNewInventoryWasIssued)
                {
                    int numIssued = 0;
                    if(mOldInventoryWasIssued) { numIssued++; }
                    if(mNewInventoryWasIssued) { numIssued++; }
                    summaryBlocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(
                        GUIStrings.Issued,
                        SoundFiles.EquipmentTransaction_OtherIssuedTools_Header, SoundFiles.EquipmentTransaction_OtherIssuedTools_Footer, numIssued));
                }

                // If a restart is allowed, the restart action clears the issued flags and rebuilds
                // the task list; otherwise the action comes from the summary launcher's tuple.
                Func<bool> onRestartProcess= AllowProcessRestartAtSummary ? new Func<bool>(() =>
                {
                    mOldInventoryWasIssued = false;
                    mNewInventoryWasIssued = false;
                    AlterTaskList(MakeTaskList());
                    return true;
                }) : x.Item1;

                return new SessionSummaryOverlayVM(
                    summaryBlocks, 
                    mInfo, 
                    0, 
                    0,
                    10, 
                    x.Item2, null, 
                    GUIStrings.CONTINUE_ALL_CAPS, 
                    onRestartProcess,
                    GUIStrings.LOGOUT_ALL_CAPS);
            });

            // Advances once LaunchSummaryScreenAndWait returns.
            NextTask();
        }

        /// <summary>
        /// Exposes the constructor's choice so the summary step and subclasses can read it.
        /// </summary>
        protected bool AllowProcessRestartAtSummary => mAllowProcessRestartAtSummary;
    }
}
