/*
 * Runs a compartment-edit session that removes tools from compartments and can also move the home
 * of the selected tools to another location. The first SelectTargetCompartment call asks whether
 * to transfer, depending on permission and connectivity. It optionally logs in and picks a
 * destination, then loads and filters tools and shows a selection screen. The selection fills a
 * queue. Each round dequeues one tool into the inherited mOldInventory and mCompartmentAddress
 * fields and continues the base task list. ResetUserSelections counts each result and then either
 * repeats, runs the transfer once the queue is empty, or finishes. FinalUserFeedback shows totals
 * from the counters.
 */
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.Locations;
using System;
using System.Collections.Generic;
using GuiShared.ViewModels;
using GuiShared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI;
using ToolControlGUI.Shared;
using System.Data.Common;
using Database;
using ToolControlDevice.LockerHub;
using System.Linq;
using Common;

namespace ToolControlDevice.Hardware.Compartments
{
    public class ToolRemoveProcessVM : CompartmentEditProcessVM
    {
        /// <summary>
        /// Stays null until the first selection. SelectTargetCompartment uses null to tell the
        /// opening pass from later rounds.
        /// </summary>
        Queue<ToolDisplay> mRemoveToolQueue;
        /// <summary>
        /// Holds the whole selection, including tools without a compartment. It is assigned only
        /// when a transfer was chosen.
        /// </summary>
        List<ToolDisplay> mTransferToolList;
        /// <summary>
        /// Set only after a destination other than this device is picked. It is cleared again if a
        /// failed transfer is given up, which also drops the Transfer block from the summary.
        /// </summary>
        bool mWillTransferTools;
        LocationTreeDisplay mTransferLocation;
        int mRemovedCount;
        int mIssuedCount;
        public ToolRemoveProcessVM(IDeviceInfo info, Database.DisplayClasses.ToolDisplayCache toolDisplayCache, Action<object> callback)
            : base(info, toolDisplayCache, callback)
        {
        }


        /// <summary>
        /// The first call starts the question-and-selection flow. Every later round just takes the
        /// next queued tool.
        /// </summary>
        protected override void SelectTargetCompartment()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolRemoveStart, mInfo, () =>
            {
                if (mRemoveToolQueue == null)
                    DetermineToolsAndOperation();
                else
                    AdvanceNextToolToRemove();
            }, () => GeneralTaskLaunchErrorHandler());
        }

        void DetermineToolsAndOperation()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessDetermineToolsRemoveOp, mInfo, () =>
            {
                // This permission decides whether the transfer question is offered at all. Without
                // it, only plain removal is possible.
                bool hasIssuePermission = mInfo.CurrentEmployeePermissionsAtDevice[899];

                if (hasIssuePermission)
                {
                    // A null ServiceInterface is treated as offline. Removal is still allowed, but
                    // the transfer is not offered.
                    if (mInfo.ServiceInterface == null) //allow to remove tools while offline
                    {
                        Log.Write("Device is offline, asking user if they still want to just remove tools from compartments.");
                        string message = $"An active service connection is required to transfer tools to another device.  This device is currently offline.\nDo you still want to remove tools from their compartments?";
                        string noButtonText = GUIStrings.Cancel;
                        new DialogOverlayVM(message, mInfo, r =>
                                            {
                                                if (r)
                                                    CompileToolSelectionListAndExecuteOperation(false);
                                                else
                                                    NextTask(new ConditionInfo(ConditionCodes.TaskAborted, ConditionLocations.DeviceDisplayLockerHubCompartmentEditNoServices), true);
                                            }, "Select tools to remove", noButtonText).Launch();
                    }
                    else
                    {
                        Log.Write("User has permission to change tool home location at this device and device is online, prompting if they want to change home location");
                        new DialogOverlayVM("Would you also like to transfer tools to another device?", mInfo, r => 
                        {
                            if (r)
                            {
                                // The login must finish before locations are fetched. A failure in
                                // either step aborts with UnableToConnectToService.
                                ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditRetrieveLocationsForTransfer, mInfo, () => 
                                {
                                    ConnectToDropOffService();
                                    RetrieveLocations();
                                }, () => NextTask(new ConditionInfo(ConditionCodes.UnableToConnectToService, ConditionLocations.DeviceDisplayLockerHubCompartmentEditRetrieveLocationsForTransfer), true));
                            }
                            else
                            {
                                CompileToolSelectionListAndExecuteOperation(false);
                            }
                        }, "Transfer tools", "No").Launch();
                    }
                }
                else
                {
                    Log.Write("User does not have permission to change tool home location at this device.");
                    CompileToolSelectionListAndExecuteOperation(false);
                }
            }, () => GeneralTaskLaunchErrorHandler());
        }
        
        /// <summary>
        /// When the queue is empty, the inherited inventory is set to null and the address to -1.
        /// NextTask still runs, so the base task list proceeds with no tool. An empty selection
        /// reaches this branch immediately.
        /// </summary>
        void AdvanceNextToolToRemove()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditAdvanceNextToolToRemove, mInfo, () =>
            {
                if (mRemoveToolQueue.Count > 0)
                {
                    mOldInventory = mRemoveToolQueue.Dequeue();
                    mCompartmentAddress = mOldInventory.CompartmentInfo.CompartmentNumber;
                }
                else
                {
                    mOldInventory = null;
                    mCompartmentAddress = -1;
                }

                NextTask(null, true);
            }, () => GeneralTaskLaunchErrorHandler());
        }

        /// <summary>
        /// Runs after each tool's base tasks. For example, with 3 tools selected, the first two
        /// passes find tools still queued, rebuild the task list and repeat. The third pass finds
        /// the queue empty, so it either transfers or ends through the base reset.
        /// </summary>
        protected override void ResetUserSelections()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolRemoveFinish, mInfo, () =>
            {
                // The issued count follows the inherited flag set by the base process. The removed
                // count only grows when a tool was actually dequeued.
                if (mOldInventoryWasIssued)
                    mIssuedCount++;
                if (mOldInventory != null)
                    mRemovedCount++;
                if (mRemoveToolQueue.Count > 0)
                {
                    AlterTaskList(MakeTaskList());
                    NextTask(null, true);
                }
                else if (mWillTransferTools)
                    ExecuteToolTransfer();
                else
                    base.ResetUserSelections();
            }, () => GeneralTaskLaunchErrorHandler());
        }

        /// <summary>
        /// Moves every selected tool, including those never queued for removal, from this device's
        /// location to the chosen destination. On error the user may retry, which calls this method
        /// again. Cancelling clears the transfer flag and lets the session continue.
        /// </summary>
        void ExecuteToolTransfer()
        {
            LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.DeviceDisplayLockerHubCompartmentEditExecuteTransferOnRemove, () =>
            {
                new ToolResponsibilityTransferVM(mInfo, mTransferToolList.Select(t => t.Id).ToList(), mInfo.DeviceLocation.Id,
                                                 mTransferLocation.Id, mInfo.CurrentEmployee.Id, mInfo.UserDefinedFieldCache, null,
                                                 err =>
                                                 {
                                                     if (err == null)
                                                         NextTask(null, true);
                                                     else
                                                     {
                                                         string message = "Would you like to try again?";
                                                         string yes = GUIStrings.Retry;
                                                         string no = GUIStrings.Cancel;
                                                         new DialogOverlayVM(message, mInfo, r =>
                                                         {
                                                             if (r)
                                                                 ExecuteToolTransfer();
                                                             else
                                                             {
                                                                 mWillTransferTools = false;
                                                                 NextTask(null, true);
                                                             }
                                                         }, yes, no).Launch();
                                                     }
                                                 }, true).Launch();
            }, true, true);
        }

        /// <summary>
        /// The summary blocks are built inside the factory passed to LaunchSummaryScreenAndWait, so
        /// they read the counters and flag as they stand when it runs. The tuple's first item backs
        /// the CONTINUE command and its second is the overlay's callback.
        /// </summary>
        protected override void FinalUserFeedback()
        {
            LaunchSummaryScreenAndWait(x =>
            {
                List<SessionSummaryOverlayVM.SummaryBlockInfo> blocks = new List<SessionSummaryOverlayVM.SummaryBlockInfo>();
                // The Transfer block needs both the flag and a non-empty list. A cancelled
                // transfer therefore shows only Removed and Issued totals.
                if (mWillTransferTools)
                {
                    if (mTransferToolList?.Count > 0)
                        blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Transfer, SoundFiles.BeginMaintenance, SoundFiles.EndMaintenance, mTransferToolList.Count, soundCustomFormat: "Transferred {0}"));
                }
                if (mRemovedCount > 0)
                    blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo("Removed", SoundFiles.BeginMaintenance, SoundFiles.EndMaintenance, mRemovedCount, soundCustomFormat: "Removed {0}"));
                // Issued tools get their own block with different sound files from the other
                // blocks.
                if (mIssuedCount > 0)
                    blocks.Add(new SessionSummaryOverlayVM.SummaryBlockInfo(GUIStrings.Issued, SoundFiles.ToolReturned, SoundFiles.IncorrectBarcode, mIssuedCount));

                return new SessionSummaryOverlayVM(blocks, mInfo, callback: x.Item2, optionalLeftCommandLabel: GUIStrings.CONTINUE_ALL_CAPS, optionalLeftCommandCallback: x.Item1, optionalRightCommandLabel: GUIStrings.LOGOUT_ALL_CAPS);
            });
            NextTask(null, true);
        }

        /// <summary>
        /// Nests the badge login inside two service-operation wrappers, each given its own
        /// condition location for error reporting.
        /// </summary>
        void ConnectToDropOffService()
        {
            LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.DeviceDisplayLockerHubCompartmentEditConnectToDropOffServiceStart, () =>            
                mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DropOffDisplayPleaseWaitLoginVMTryServiceOp, () =>
                        mInfo.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, mInfo.CurrentEmployee.Badge, null), false, true), false, true);
        }

        /// <summary>
        /// The picker starts from this device's location. Choosing nothing, or choosing this device
        /// itself, aborts with TaskAborted. A different location turns on transfer mode, and then
        /// tools are listed with the transfer filter.
        /// </summary>
        void RetrieveLocations()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditRetrieveLocations, mInfo, () =>
            {
                new ToolHomeLocationPickerOverlayVM(mInfo, mInfo.DeviceLocation.Id, newLocation =>
                {
                    ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolTransfer, mInfo, () =>
                    {
                        if (newLocation != null)
                        {
                            if (newLocation.Id == mInfo.DeviceLocation.Id)
                                NextTask(new ConditionInfo(ConditionCodes.TaskAborted, ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolTransfer), true);
                            else
                            {
                                mWillTransferTools = true;
                                mTransferLocation = newLocation;
                                CompileToolSelectionListAndExecuteOperation(true);
                            }
                        }
                        else
                            NextTask(new ConditionInfo(ConditionCodes.TaskAborted, ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolTransfer), true);
                    }, () => GeneralTaskLaunchErrorHandler());
                }).Launch();
            }, () => GeneralTaskLaunchErrorHandler());
        }

        /// <summary>
        /// Opens a database connection only long enough to read the tools at this device's
        /// location, then releases it before the selection screen launches.
        /// </summary>
        void CompileToolSelectionListAndExecuteOperation(bool toolsWillBeTransferred)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditCompileToolSelectionList, mInfo, () =>
            {
                List<ToolDisplay> toolsInDeviceLocation;
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    toolsInDeviceLocation = new ToolDisplayGetter(conn, mInfo.UserDefinedFieldCache).FilterByLocationId(mInfo.DeviceLocation.Id, false);
                }
                List<ToolDisplay> filteredTools;
                // In transfer mode, tools without a compartment stay selectable as long as they
                // are not in a kit and their issue behavior passes the RFID-cabinet check. Plain
                // removal lists only non-kit tools that sit in a compartment.
                if (toolsWillBeTransferred)
                {
                    filteredTools = toolsInDeviceLocation.Where(di => !di.IsInKit && IssueBehaviorHelper.ValidToIssueOrReturnFromRfidCabinet(di.MasterTool.IssueBehavior)).ToList();
                }
                else
                {
                    filteredTools = toolsInDeviceLocation.Where(di => di.CompartmentInfo != null && !di.IsInKit).ToList();
                }
                
                new RemoveToolsFromCompartmentSelectVM(mInfo, filteredTools, OnToolsSelected, true, 0).Launch();
            }, () => GeneralTaskLaunchErrorHandler());
        }

        /// <summary>
        /// A null selection means the user cancelled and ends with TaskAborted. For example,
        /// selecting 4 tools where 1 has no compartment queues 3 for removal, while all 4 are kept
        /// for the transfer.
        /// </summary>
        void OnToolsSelected(List<ToolDisplay> selectedTools)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolRemoveExecuteFromSelection, mInfo, () =>
            {
                if (selectedTools != null)
                {
                    mRemoveToolQueue = new Queue<ToolDisplay>(selectedTools.Where(t => t.CompartmentInfo != null));
                    if (mWillTransferTools)
                        mTransferToolList = selectedTools;
                    AdvanceNextToolToRemove();
                }
                else
                    NextTask(new ConditionInfo(ConditionCodes.TaskAborted, ConditionLocations.DeviceDisplayLockerHubCompartmentEditToolRemoveExecuteFromSelection), true);
            }, () => GeneralTaskLaunchErrorHandler());
        }

        /// <summary>
        /// Used for removal, it reports right away with no condition, a false flag and the target
        /// compartment's type. It shows nothing to the user and ignores the inventory arguments.
        /// </summary>
        public class CompartmentOperationSelectorToolRemove : ICompartmentOperationSelector
        {
            public void Start(WcfCompartment targetCompartment, ToolDisplay existingCompartmentInventory, ToolDisplay newCompartmentInventory, 
                              bool supportsDropOffCompartments, bool toolSelectedInsteadOfCompartment, Action<CompartmentOperationSelection> callback)
            {
                callback?.Invoke(new CompartmentOperationSelection(null, false, targetCompartment.Type, false));
            }
        }
    }
}
