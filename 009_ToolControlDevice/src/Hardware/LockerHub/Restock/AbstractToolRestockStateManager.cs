/*
 * Runs a restock session as a repeating task list: the user picks empty consumable compartments,
 * each compartment is handed to a hardware-specific step, the outcome is saved, and the session
 * either loops or ends with a summary. The selection step fills a queue of chosen tool displays.
 * Each pass dequeues one into mCurrentRestockSelection, which the restock, save and loop-check
 * steps all read. Subclasses supply the door handling and the list of user-reportable errors.
 * Saved updates build up in mRestockUpdateList and mTotalRestockedQty for the summary, and the
 * tool list is disposed in the cleanup step that follows the summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AndonLights;
using Common;
using Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Tools;
using ToolControlGUI;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.Restock
{
    public abstract class AbstractToolRestockStateManager : AbstractToolReturnWorkFlow
    {
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly DelayedCommitToolDisplayListVM mToolList;
        /// <summary>
        /// Holds the chosen compartments still waiting to be restocked. It is null before the first
        /// selection and after the user selects nothing.
        /// </summary>
        private Queue<ToolDisplay> mRestockQueue;
        protected ToolDisplay mCurrentRestockSelection;
        protected FxUserErrorReportingVM mDiagnosticsHandler;
        /// <summary>
        /// Every saved update is kept here so the summary can add up the status changes across the
        /// whole session.
        /// </summary>
        protected List<WcfToolChangeUpdate> mRestockUpdateList = new List<WcfToolChangeUpdate>();
        /// <summary>
        /// Counts only the saved selections whose quantity was still above zero, so it excludes
        /// bins that were skipped or reported as incorrect.
        /// </summary>
        private int mTotalRestockedQty;

        protected AbstractToolRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            // This list is the source for the restock candidates and is reloaded after each save.
            // It is built for the session employee at this device's location.
            mToolList = new DelayedCommitToolDisplayListVM(mInfo, mInfo.SessionEmployee, mInfo.DeviceLocation.Id);
        }

        /// <summary>
        /// The order matters: SaveChanges reads the quantity that RestockBin leaves on the
        /// selection, and CheckForMoreTools replaces the remaining list to loop or finish.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action>
            {
                SelectToolsForRestock,
                RestockBin,
                SaveChanges,
                CheckForMoreTools
            };
        }

        /// <summary>
        /// A candidate must sit in a compartment, must not be durable, and must have nothing
        /// available. For example, a consumable in a compartment with QuantityAvailable 0
        /// qualifies, but one with QuantityAvailable 1 does not.
        /// </summary>
        private List<ToolDisplay> GetListOfCandidatesForRestock()
        {
            return mToolList.Tools
                .Where(t => t.CompartmentInfo != null && !t.MasterTool.IssueBehavior.IsDurable() && t.QuantityAvailable == 0)
                .ToList();
        }


        private void SelectToolsForRestock()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolRestockStateManager_SelectToolsForRestock, mInfo, () =>
            {
                // If slots from an earlier selection are still queued, the selection screen is
                // skipped and the next slot is taken directly.
                if (mRestockQueue?.Count > 0)
                {
                    // If there's more to be had in the queue
                    mCurrentRestockSelection = mRestockQueue.Dequeue();
                    // Advance the state machine
                    NextTask();
                    return;
                }
                // Launch a screen so the user can select what tools to restock.
                new RestockToolRolledUpSelectVM("*Select tool type for restock", GetListOfCandidatesForRestock(), mInfo, delegate(List<ToolDisplay> tools)
                {
                    Log.Write("User selected " + (tools == null ? "0" : tools.Count.ToString()) + " tools for restock");
                    if (tools?.Count > 0)
                    {
                        // There's work to be done, initialize the queue
                        mRestockQueue = new Queue<ToolDisplay>(tools.OrderBy(t => t.MasterTool.Id).ThenBy(t => t.CompartmentInfo.CompartmentNumber));
                        //Grab the next item
                        mCurrentRestockSelection = mRestockQueue.Dequeue();
                        // Advance the state machine
                        NextTask();
                    }
                    else
                    {
                        // If no return, go to the summary.
                        mRestockQueue = null;
                        mCurrentRestockSelection = null;
                        // Advance the state machine
                        NextTask();
                    }
                }, 15).Launch();
            }, () =>
            {
                NextTask();
            });
        }

        private void RestockBin()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolRestockStateManager_RestockBin, mInfo, () =>
            {
                // With no selection there is no bin to open, so the state machine just advances.
                if (mCurrentRestockSelection == null)
                {
                    NextTask();
                    return;
                }

                //Now show the multi-restock screen for the bin
                ConditionInfo result = RestockBinWithStatusScreen();

                // Dropping the selection means nothing is saved for this bin. CheckForMoreTools
                // then ends the session even if more slots are still queued.
                if (result.Condition == ConditionCodes.eSelect_DontReturnBin)
                {
                    mCurrentRestockSelection = null;

                    // Continue to next state.
                    NextTask();
                    return;
                }

                // Resetting the quantity to 0 means the saved update records the slot as still
                // empty, and the slot is not counted in mTotalRestockedQty.
                if (result.Condition == ConditionCodes.Okay_EmployeeReportsIncorrectRestockResult)
                {
                    mCurrentRestockSelection.ToolInfo.Quantity = 0;
                    // Continue to next state.
                    NextTask();
                    return;
                }

                NextTask(result);
            }, () =>
            {
                NextTask();
            });
        }

        protected abstract ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress,
            ToolConfirmAndStatusChangeVM statusConfirmVM);

        protected abstract List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(
            int compartmentNumber);

        private ConditionInfo RestockBinWithStatusScreen()
        {
            // The compartment number also serves as the door address for the hardware step and for
            // the displayed instructions.
            int compartmentAddress = mCurrentRestockSelection.CompartmentInfo.CompartmentNumber;
            mDiagnosticsHandler =
                new FxUserErrorReportingVM(mInfo, GetRestockBinWithStatusScreenSupportedUserErrors(compartmentAddress));
            string instructions = "Restocking " + WcfCompartment.CompartmentNumberToString(compartmentAddress);

            // The slot is presumed loaded with one unit; RestockBin sets the quantity back to 0
            // when the employee reports an incorrect result.
            mCurrentRestockSelection.ToolInfo.Quantity = 1;
            // The last two lambdas record a doors-closed-not-reading or door-won't-close report on
            // mDiagnosticsHandler, and the hardware step watches for it through that field.
            var statusConfirmVM = new ToolConfirmAndStatusChangeVM(mCurrentRestockSelection, mInfo, mToolDisplayCache,
                mInfo.CurrentEmployeePermissionsAtDevice.ToArray(), null, 0, instructions,
                GUIStrings.SetStatusIfNeeded + "\n*Restock tool and close door", false,
                "*Finish restock without loading this bin",
                mDiagnosticsHandler.ShowUserErrorReportingOptions,
                () => mDiagnosticsHandler.UserError = FxDoorOperationCancelReasons.DoorsClosedNotReading,
                () => mDiagnosticsHandler.UserError = FxDoorOperationCancelReasons.DoorWontClose);

            // The panel is shown first. The subclass then drives the door and returns the outcome
            // that RestockBin acts on.
            statusConfirmVM.Launch(); // popping the panel up.
            return RestockBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
        }

        private void SaveChanges()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolRestockStateManager_SaveChanges, mInfo, () =>
            {
                if (mCurrentRestockSelection != null)
                {
                    // An update is sent even when the quantity is 0, so a slot left empty is still
                    // recorded; only a positive quantity counts toward the total.
                    if (mCurrentRestockSelection.ToolInfo.Quantity > 0)
                    {
                        mTotalRestockedQty++;
                    }

                    WcfToolChangeUpdate wcfUpdate =
                        mCurrentRestockSelection.WcfUpdate(DateTime.UtcNow, mInfo.CurrentEmployee);

                    mRestockUpdateList.Add(wcfUpdate);

                    ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, wcfUpdate, 
                        mInfo.EventInfo.DeviceLocationId, mInfo.EventInfo.DeviceLocationId);

                    // Reloading here lets the candidate query in CheckForMoreTools work from the
                    // list as it stands after this save.
                    mToolList.ReloadAllChangedTools();
                }

                // Continue to next state.
                NextTask();
            }, () =>
            {
                NextTask();
            });
        }

        /// <summary>
        /// Picks the next round. If slots are still queued, the full task list repeats. If there is
        /// no selection or no candidates are left, the session goes to the summary and cleanup.
        /// Otherwise the task list also repeats, for example when the user chose 3 slots, all 3 are
        /// done and other empty slots remain, so the selection screen opens again.
        /// </summary>
        private void CheckForMoreTools()
        {
            try
            {
                //This should queue another workflow if an item is still in the queue
                if (mCurrentRestockSelection != null && mRestockQueue?.Count > 0)
                {
                    AlterTaskList(MakeTaskList());
                }
                else if (mCurrentRestockSelection == null || GetListOfCandidatesForRestock().Count == 0)
                {
                    AlterTaskList(new List<Action> { ShowSummary, CleanUp });
                }
                else
                {
                    AlterTaskList(MakeTaskList());
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                AlterTaskList(new List<Action> { ShowSummary, CleanUp });
            }
            finally
            {
                // The altered task list is started in every case, including after an exception.
                NextTask();
            }
        }

        private void ShowSummary()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractToolRestockStateManager_ShowSummary,
                mInfo, () =>
                {
                    try
                    {
                        // Build and launch the session summary
                        LaunchSummaryScreenAndWait(x => SessionSummaryFactory.CreateRestockSessionSummaryVM(mTotalRestockedQty, mRestockUpdateList.Sum(u => u.ToolStatusChanges?.Length ?? 0), mInfo,
                            x.Item1, 15, x.Item2));
                    }
                    finally
                    {
                        // Continue to next state.
                        NextTask();
                    }
                }, null);
        }

        /// <summary>
        /// A failure while disposing is logged and swallowed, and the workflow still advances.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                mToolList.Dispose();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                // Continue to next state
                NextTask();
            }
        }
    }
}
