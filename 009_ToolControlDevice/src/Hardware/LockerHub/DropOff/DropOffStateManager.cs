/*
 * Runs one tool drop-off at a locker hub as a chain of steps. It loads candidates and tools in
 * process, lets the user pick tools and a door, then switches to one of two step lists depending
 * on whether that door is a drop chute. Each step ends by calling NextTask, with or without a
 * ConditionInfo, and branches reshape the remaining steps through GetCurrentTaskList and
 * AlterTaskList. Fields carry results between steps: the selection, door address and chute flag,
 * the scanned tag, a chute error the user chose not to retry, and the service result used for the
 * receipt. Several steps block a PleaseWaitVM worker on a ManualResetEvent until a hardware
 * callback fires, and the chute commands throw on failure so that the cancel callback can offer a
 * retry.
 */
using Common;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.LockerHub;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;
using static ToolControlDevice.Hardware.LockerHub.FxLocker.DoorOperations;

namespace ToolControlDevice.Hardware.LockerHub.DropOff
{
    /// <summary>
    /// The info argument goes to the base workflow. The cache, the login info and the target
    /// employee are kept for loading candidates and for the tool selection screen.
    /// </summary>
    public class DropOffStateManager : AbstractToolReturnWorkFlow
    {
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly WcfDropOffDeviceLogInInfo mCurrentLoggedInInfo;
        private readonly WcfEmployee mTargetEmployee;

        /// <summary>
        /// Filled by GetInfoFromService and shown by SelectDropOffTools. The list holds both
        /// regular and personal tools.
        /// </summary>
        private List<IDropOffToolDisplay> mDropOffToolCandidates;
        /// <summary>
        /// Tools in process at this device's location. They are used only to mark compartments as
        /// occupied when the door is picked.
        /// </summary>
        private List<WcfToolInProcess> mToolsInProcess;
        /// <summary>
        /// The user's pick. RequestDroppedOffToolUpdates, the summary screen and the receipt all
        /// read it, so it must be set before any of them run.
        /// </summary>
        private List<IDropOffToolDisplay> mSelectedTools;

        /// <summary>
        /// Recomputed on every door choice. It picks the step list and the chute-only branches in
        /// SecureTool and ValidateTag.
        /// </summary>
        private bool mIsDropChute;
        private int mCompartmentAddress;
        /// <summary>
        /// Written by both scan paths and sent to ValidateAvailableTag and DropOffTools. A blank
        /// chute scan resets it to null.
        /// </summary>
        private string mScannedTag;
        /// <summary>
        /// Set only when the user declines a chute retry. It makes CloseDropChute skip, and
        /// FinalUserFeedback hands it to the final NextTask.
        /// </summary>
        private ConditionInfo mDropChuteErrorInfo;

        /// <summary>
        /// UTC time of the drop-off request. It is reused for the status updates and converted to
        /// local time on the receipt.
        /// </summary>
        private DateTime mEventTime;
        /// <summary>
        /// The service result of DropOffTools. It is read only by PrintDropOffReceipt to fill in
        /// the in-process ids.
        /// </summary>
        private List<WcfToolInProcess> mUpdatedToolsInProcess;

        public DropOffStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfDropOffDeviceLogInInfo currentLoggedInInfo, WcfEmployee targetEmployee) : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mCurrentLoggedInInfo = currentLoggedInInfo;
            mTargetEmployee = targetEmployee;
        }

        /// <summary>
        /// Only the shared opening steps are listed here. The remaining steps are appended by
        /// SelectDropOffCompartment once the door type is known.
        /// </summary>
        protected override List<Action> MakeTaskList()
        {
            return new List<Action> { GetInfoFromService, SelectDropOffTools, SelectDropOffCompartment };
        }
        /// <summary>
        /// In the chute flow the tool goes in first and the tag is read by the chute scanner
        /// inside. The chute then opens and closes before the drop-off is recorded.
        /// </summary>
        private List<Action> GetDropChuteActions()
        {
            return new List<Action>
            {
                ObtainTagFromDrawer,
                SecureTool,
                DropChuteTagScan,
                OpenDropChute,
                CloseDropChute,
                RequestDroppedOffToolUpdates,
                FinalUserFeedback
            };
        }
        /// <summary>
        /// In the compartment flow the user scans the tag externally and it is validated before the
        /// compartment door is opened.
        /// </summary>
        private List<Action> GetNonDropChuteActions()
        {
            return new List<Action>
            {
                ObtainTagFromDrawer,
                ExternalTagScan,
                SecureTool,
                RequestDroppedOffToolUpdates,
                FinalUserFeedback
            };
        }

        /// <summary>
        /// Both loads run inside one PleaseWaitVM. If the wait is cancelled, the step ends with
        /// ServiceFail rather than advancing.
        /// </summary>
        private void GetInfoFromService()
        {
            new PleaseWaitVM(() =>
            {
                LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.DropOffService_GetToolDropOffCandidates, () =>
                {
                    var dropOffService = mInfo.ServiceInterface;
                    mDropOffToolCandidates = GetDropOffCandidates(dropOffService);
                    Log.Write($"Loaded {mDropOffToolCandidates?.Count() ?? 0} Drop Off Tool Candidates");

                    // Filters by this device's location id, matched either as the location or as
                    // the destination location.
                    mToolsInProcess = dropOffService.ToolsInProcessFilterByLocationIdOrDestLocationId(mInfo.DeviceLocation.Id);
                    Log.Write($"Loaded {mToolsInProcess?.Count() ?? 0} drop off Tools In Process");
                }, true, true);
                NextTask();
            }, LocalizedText.GUIStrings.Downloading, mInfo, ConditionLocations.DropOffService_GetToolDropOffCandidates, cancelCallback: () =>
            NextTask(new ConditionInfo(ConditionCodes.ServiceFail, ConditionLocations.DropOffService_GetToolDropOffCandidates))).Launch();
        }
        /// <summary>
        /// The selection screen is launched from a background task. Its callback stores the list
        /// and decides whether the flow continues.
        /// </summary>
        private void SelectDropOffTools()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DropOffService_SelectTool, mInfo, () =>
            {
                new ToolDropOffSelectVM(mDropOffToolCandidates, mTargetEmployee, mToolDisplayCache, mCurrentLoggedInInfo, mInfo, (t) =>
                {
                    int selectDropOffToolsCount = t?.Count ?? 0;
                    Log.Write($"User selected {selectDropOffToolsCount} tools");
                    mSelectedTools = t;
                    // An empty or null selection ends the workflow as ProcessCancelled.
                    NextTask(selectDropOffToolsCount > 0
                        ? null
                        : new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_SelectTool));
                }).Launch();
            });
        }
        /// <summary>
        /// Lights the doors the user may use and then opens the door picker. The chosen address and
        /// door type decide the rest of the workflow.
        /// </summary>
        private void SelectDropOffCompartment()
        {
            var hardwareLayer = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
            // Excludes each module with an address above 0 whose item type is not a drop-off
            // candidate, or that already holds a tool in process. For example, a tool in process
            // with Compartment 5 puts address 5 in the list. If the hardware is not an
            // ILockerHubMainHw, the list is null.
            var notSelectableAddresses = hardwareLayer?.FxSetup.CompartmentDisplays.Where((cd) => cd.Module.Address > 0 && (!cd.Module.ItemType.IsDropOffCandidate() ||
                     mToolsInProcess.Any((tip) => tip.Compartment == cd.Module.Address))).Select((cd) => cd.Module.Address)
                    .ToList();

            DoorOperations.LedIndicateAvailableDoors(mInfo, notSelectableAddresses, () =>
            {
                new FxDoorPickerVM(mInfo, (selectedDoorAddress) =>
                {
                    Log.Write($"selected door address: {selectedDoorAddress}");
                    if (selectedDoorAddress != null)
                    {
                        // If no module item is found at the address, the type falls back to 0 and
                        // the door is treated as a regular compartment.
                        mIsDropChute = (hardwareLayer?.FxSetup.SetupInfo.GetModuleItem(selectedDoorAddress.Value)?.ItemType ?? 0) == FxModuleItemTypes.ChuteDropOffDoor;

                        mCompartmentAddress = selectedDoorAddress.Value;

                        // Replaces the remaining steps with the list for this door type. Choosing
                        // again, as after the return-tool button, swaps the list again.
                        if (mIsDropChute)
                        {
                            AlterTaskList(GetDropChuteActions());
                        }
                        else
                        {
                            AlterTaskList(GetNonDropChuteActions());
                        }
                        NextTask();
                    }
                    else
                    {
                        NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_SelectCompartment));
                    }
                }, $"{GUIStrings.Select}: {GUIStrings.DropOffCompartment}", true, notSelectableAddresses).Launch();
            });
        }
        /// <summary>
        /// Lets the user take a bag or tag from the first bag/tag drawer module. Without a drawer
        /// the step is skipped.
        /// </summary>
        private void ObtainTagFromDrawer()
        {
            var hardwareLayer = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;

            var bagTagDrawer = hardwareLayer?
                .FxSetup.FilterModuleItemsByType(FxModuleItemTypes.BagTagDrawer).FirstOrDefault();

            if (bagTagDrawer != null)
            {
                DoorOperations.LedIndicateOpenDoor(mInfo, bagTagDrawer.Address, () =>
                {
                    DoorOperations.OpenDoorAndMonitor(mInfo, bagTagDrawer.Address, GUIStrings.ObtainBagOrTagFromDrawer,
                        new List<FxDoorOperationCancelReasons>
                    {
                            FxDoorOperationCancelReasons.Timeout,
                            FxDoorOperationCancelReasons.ForcedOpen,
                            FxDoorOperationCancelReasons.OpenTooLongError
                    },
                    (r) =>
                    {
                        // A door left open on cancel must be closed by the user before the flow
                        // moves on with that condition.
                        if (r == ConditionCodes.DoorLeftOpenOnCancel)
                        {
                            MakeUserCloseDoorThenProceed(bagTagDrawer.Address, GUIStrings.CloseDoor, r, ConditionLocations.DropOffService_ObtainTagFromDrawer);
                        }
                        else
                        {
                            // Every other result, including success, is passed on as the step's
                            // condition once the LEDs are off.
                            TurnOffAllLeds(mInfo, () => NextTask(
                            new ConditionInfo(r, ConditionLocations.DropOffService_ObtainTagFromDrawer)));
                        }
                    });
                });
            }
            else
            {
                Log.Write("No bag/tag drawer available, moving on to next step");
                NextTask();
            }
        }
        /// <summary>
        /// Asks the user to scan the tag with the external scanner. A blank result offers a rescan
        /// or a cancel.
        /// </summary>
        private void ExternalTagScan()
        {
            new UserScanRequestVM(GUIStrings.TagScanPrompt, (scanResult) =>
            {
                Log.Write($"User scan: {scanResult}");
                mScannedTag = scanResult;

                if (string.IsNullOrWhiteSpace(scanResult))
                {
                    new DialogOverlayVM(GUIStrings.TagNotScanned, mInfo, (ans) =>
                    {
                        if (ans)
                        {
                            // A rescan starts ExternalTagScan again as a new background task
                            // instead of running inside this dialog callback.
                            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(ExternalTagScan);
                        }
                        else
                        {
                            NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_ExternalTagScan));
                        }
                    }, GUIStrings.Continue, GUIStrings.Cancel, 0, true).Launch();
                }
                else
                {
                    ValidateTag();
                }
            }, mInfo).Launch();
        }

        /// <summary>
        /// Called from ExternalTagScan before the tool is placed, and from DropChuteTagScan after
        /// the tool is already in the chute. That difference drives the branches in the cancel
        /// callback.
        /// </summary>
        private void ValidateTag()
        {
            new PleaseWaitVM(() =>
            {
                mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DropOffService_ValidateTag, () =>
                 {
                     mInfo.ServiceInterface.ValidateAvailableTag(mScannedTag);
                     Log.Write("Tag validated");
                 });
                NextTask();
            }, GUIStrings.Validating, mInfo, ConditionLocations.DropOffService_ValidateTag, cancelCallback: () =>
            {
                // When validation fails, the user may pick a new bag or tag or cancel the
                // drop-off.
                new DialogOverlayVM($"{GUIStrings.Tag}: {GUIStrings.Invalid}.  {GUIStrings.SelectOptionPrompt}", mInfo, (ans) =>
                {
                    if (ans)
                    {
                        // The tool is already in the chute at this point. The chute step list is
                        // restored from the start and the user must empty and close the door
                        // first.
                        if(mIsDropChute)
                        {
                            AlterTaskList(GetDropChuteActions());
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.Success, ConditionLocations.DropOffService_ValidateTag_SelectNewTag);
                        }
                        else
                        {
                            // Nothing has been placed yet, so the compartment step list restarts
                            // from ObtainTagFromDrawer.
                            AlterTaskList(GetNonDropChuteActions());
                            NextTask();
                        }
                        
                    }
                    else
                    {
                        if (mIsDropChute)
                        {
                            // Cancelling still requires the chute to be emptied and closed before
                            // the flow ends as ProcessCancelled.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_ValidateTag_SelectNewTag);
                        }
                        else
                        {
                            NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_ValidateTag));
                        }
                    }
                }, GUIStrings.SelectNewBagTag, GUIStrings.Cancel).Launch();
            }).Launch();
        }

        /// <summary>
        /// Opens the chosen door and waits for the user to place the tool. The door result decides
        /// whether to continue, go back or stop.
        /// </summary>
        private void SecureTool()
        {
            if (mIsDropChute)
            {
                try
                {
                    // The placement guide is optional. A failure is logged and the door still
                    // opens.
                    DropChuteHelper.GetDropChuteScannerInterface(mInfo, ConditionLocations.DropOffService_SecureTool).ActivatePlacementGuide();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            var selectableErrors = new List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.UserReturnToolButton,
                FxDoorOperationCancelReasons.LockedMainDoorOpen,
                FxDoorOperationCancelReasons.LockedChuteDoorOpen,
                FxDoorOperationCancelReasons.ForcedOpen,
                FxDoorOperationCancelReasons.OpenTooLongError
            };
            // For a chute door, LockedChuteDoorOpen is not offered as a cancel reason.
            if (mIsDropChute)
            {
                selectableErrors.Remove(FxDoorOperationCancelReasons.LockedChuteDoorOpen);
            }
            DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress, () =>
            {
                DoorOperations.OpenDoorAndMonitor(mInfo, mCompartmentAddress, mIsDropChute ? GUIStrings.SecureToolInDropChute : GUIStrings.SecureToolInCompartment, selectableErrors, (r) =>
                {
                    TurnOffAllLeds(mInfo, () =>
                    {
                        // These two results restart part of the flow. In both cases the user must
                        // first remove the items and close the door.
                        if (r == ConditionCodes.UserReturnToolButtonClicked || r == ConditionCodes.LockUnlockedEarly)
                        {
                            GetCurrentTaskList();
                            if (r == ConditionCodes.UserReturnToolButtonClicked)
                            {
                                // The return-tool button sends the user back to the door picker,
                                // which then installs a fresh step list.
                                AlterTaskList(new List<Action>{SelectDropOffCompartment});
                            }
                            else
                            {
                                // After an early unlock, the remaining steps become the list from
                                // GetNonDropChuteActions.
                                AlterTaskList(GetNonDropChuteActions());
                            }
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.Success, ConditionLocations.DropOffService_SecureTool_Cancel);
                        }
                        else if (r == ConditionCodes.ProcessCancelled)
                        {
                            // A cancel still requires the door to be emptied and closed before the
                            // flow ends as ProcessCancelled.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.RemoveItemsAndCloseDoor, ConditionCodes.ProcessCancelled, ConditionLocations.DropOffService_SecureTool);
                        }
                        else if (r != ConditionCodes.Success)
                        {
                            NextTask(new ConditionInfo(r, ConditionLocations.DropOffService_SecureTool));
                        }
                        else
                        {
                            NextTask();
                        }
                    });
                });
            });
        }

        /// <summary>
        /// Reads the tag with the chute's own scanner. A blank read queues SecureTool and
        /// DropChuteTagScan again.
        /// </summary>
        private void DropChuteTagScan()
        {
            // Set only inside the scan callback and read by the completion callback after the
            // worker returns. If the wait is cancelled, TagNotScannedPrompt runs and then
            // NextTask.
            bool scanSuccess = false;
            new PleaseWaitVM(() =>
            {
                using (var resetEvent = new ManualResetEvent(false))
                {
                    DropChuteHelper.GetDropChuteScannerInterface(mInfo, ConditionLocations.DropOffService_DropChuteTagScan).ScanBarcode((data) =>
                    {
                        // After a blank read the worker stays blocked until the user dismisses the
                        // not-scanned message, because the event is set only in that prompt's
                        // callback.
                        if (string.IsNullOrWhiteSpace(data))
                        {
                            Log.Write("Tag Not Scanned");
                            mScannedTag = null;
                            TagNotScannedPrompt(() =>
                            {
                                resetEvent.Set();
                            });
                        }
                        else
                        {
                            Log.Write($"Tag Scanned: {data}");
                            mScannedTag = data;
                            scanSuccess = true;
                            resetEvent.Set();
                        }
                    }, 3000);
                    // Blocks the PleaseWaitVM worker until one of the two callback paths sets the
                    // event.
                    resetEvent.WaitOne();
                }
            }, GUIStrings.DropChute + ": " + GUIStrings.Scanning, mInfo, ConditionLocations.DropOffService_DropChuteTagScan, () =>
            {
                // A successful read goes on to ValidateTag. Otherwise NextTask runs the SecureTool
                // and DropChuteTagScan steps that TagNotScannedPrompt put at the front.
                if (scanSuccess)
                {
                    ValidateTag();
                }
                else
                {
                    NextTask();
                }
            }, cancelCallback: () => TagNotScannedPrompt(() => NextTask())).Launch();
        }

        /// <summary>
        /// Plays an alert and shows a message. Only after the user dismisses it are the steps
        /// requeued and the callback run.
        /// </summary>
        private void TagNotScannedPrompt(Action callback)
        {
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Alert, LocalizedText.GUIStrings.TagNotScanned));
            new MessageOverlayVM(GUIStrings.TagNotScanned, mInfo, () =>
            {
                var remTaskList = GetCurrentTaskList();
                // Puts SecureTool and DropChuteTagScan at positions 0 and 1 of the remaining
                // steps, so the user places the tool again and the scan is retried.
                remTaskList.Insert(0, SecureTool);
                remTaskList.Insert(1, DropChuteTagScan);
                AlterTaskList(remTaskList);
                callback();
            }).Launch();
        }

        private void OpenDropChute()
        {
            DropChuteCommand((intrfc, cb) => intrfc.OpenChute(cb), ConditionLocations.DropOffService_OpenDropChute, GUIStrings.Opening);
        }
        /// <summary>
        /// Passes skipOnPrevError as true, so if the user gave up on an earlier chute error the
        /// close is skipped.
        /// </summary>
        private void CloseDropChute()
        {
            DropChuteCommand((intrfc, cb) => intrfc.CloseChute(cb), ConditionLocations.DropOffService_CloseDropChute, GUIStrings.Closing, true);
        }

        /// <summary>
        /// Runs one asynchronous chute door command on a worker and waits for its callback. A
        /// failed result is turned into an exception so the wait screen's cancel callback offers a
        /// retry.
        /// </summary>
        private void DropChuteCommand(Action<IDropChuteDoors, Action<ConditionInfo>> commandWithCallback,
            ConditionLocations location, string commandTitle, bool skipOnPrevError = false)
        {
            // Skips only when asked to and only after an earlier chute error was accepted. Opening
            // always runs.
            if (skipOnPrevError && mDropChuteErrorInfo != null)
            {
                NextTask();
                return;
            }

            ConditionInfo errorInfo = null;
            new PleaseWaitVM(() =>
            {
                using (var resetEvent = new ManualResetEvent(false))
                {
                    commandWithCallback.Invoke(DropChuteHelper.GetDropChuteDoorInterface(mInfo, location), (result) =>
                    {
                        if (result.Condition != ConditionCodes.Success)
                        {
                            errorInfo = new ConditionInfo(result.Condition, location, result.Details);
                        }
                        resetEvent.Set();
                    });
                    // Waits for the chute's callback. errorInfo is written inside that callback
                    // and read here once it has fired.
                    resetEvent.WaitOne();
                    if (errorInfo != null)
                    {
                        // Throwing carries the chute's condition and details out of the worker to
                        // the cancel callback.
                        throw new ToolControlException(errorInfo);
                    }
                }
            }, GUIStrings.DropChute + ": " + commandTitle, mInfo, location, () => NextTask(), cancelCallback: () => DropChuteRetryPrompt(() =>
            {
                // A retry calls DropChuteCommand again with the same arguments, which shows a new
                // wait screen.
                DropChuteCommand(commandWithCallback, location, commandTitle, skipOnPrevError);
            }, errorInfo ?? new ConditionInfo(ConditionCodes.UnexpectedException, location))).Launch();
        }
        /// <summary>
        /// Asks whether to retry or report the error. Reporting records the error and lets the
        /// workflow go on.
        /// </summary>
        private void DropChuteRetryPrompt(Action retryAction, ConditionInfo errorInfo)
        {
            new DialogOverlayVM($"{GUIStrings.DropChute}: {GUIStrings.Error}", mInfo, (r) =>
            {
                Log.Write($"Drop chute failed: User response to retry: {r}");
                // The answer is handled on a background task, so a retry or the next step does not
                // run inside the dialog callback.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    if (r)
                    {
                        retryAction.Invoke();
                    }
                    else
                    {
                        // The recorded error is used by CloseDropChute to skip and by
                        // FinalUserFeedback as the final condition.
                        mDropChuteErrorInfo = errorInfo;
                        NextTask();
                    }
                });
            }, GUIStrings.Retry, GUIStrings.ReportError, 15).Launch();
        }

        /// <summary>
        /// Records the drop-off with the service. It builds status updates for regular tools and
        /// sends the compartment, ids and scanned tag.
        /// </summary>
        private void RequestDroppedOffToolUpdates()
        {
            new PleaseWaitVM(() =>
            {
                mEventTime = DateTime.UtcNow;
                int compartment;
                // In the chute flow the address sent is that of the first bag/tag drawer module,
                // not the chute door. Otherwise it is the chosen compartment.
                if (mIsDropChute)
                {
                    var hardwareLayer = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
                    compartment = hardwareLayer.FxSetup.SetupInfo.FilterModuleItemsByType(FxModuleItemTypes.BagTagDrawer).First().Address;
                }
                else
                {
                    compartment = mCompartmentAddress;
                }
                if (mSelectedTools.Count > 0)
                {
                    List<WcfToolStatusUpdate> statusUpdates = null;
                    // Only DropOffToolDisplay entries produce status changes. Each contributes all
                    // ToolStatusChanges from its WcfUpdate, stamped with mEventTime and the
                    // current employee.
                    statusUpdates = mSelectedTools
                        .Where(t => t is DropOffToolDisplay)
                        .SelectMany(td => ((DropOffToolDisplay)td).WcfUpdate(mEventTime, mInfo.CurrentEmployee).ToolStatusChanges).ToList();
                    mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DropOffService_DropOffTools, () =>
                    {
                        // Regular tools and personal tools go to the service as separate id lists.
                        // The returned tools in process are kept for the receipt.
                        mUpdatedToolsInProcess = mInfo.ServiceInterface.DropOffTools(mSelectedTools.Where(t => t is DropOffToolDisplay).Select(t => t.ItemId).ToList(),
                        mSelectedTools.Where(t => t is DropOffPersonalTool).Select(t => t.ItemId).ToList(),
                        compartment, statusUpdates, mScannedTag);
                    });
                }
                NextTask();
            }, GUIStrings.PleaseWait, mInfo, ConditionLocations.DropOffService_RequestDroppedOffToolUpdates, null,
            (condition) => ServiceExceptionHandler(condition, ConditionLocations.DropOffService_RequestDroppedOffToolUpdates)).Launch();
        }

        /// <summary>
        /// Shows the session summary and always ends the workflow in the finally block, even if the
        /// summary throws.
        /// </summary>
        private void FinalUserFeedback()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DropOffService_FinalUserFeedback, mInfo, () =>
            {
                try
                {
                    Action printReceiptCallback = null;
                    // The receipt action is passed to the summary only when a printer supports it;
                    // otherwise it stays null.
                    if(ReceiptMaker.IsPrintSupported(mInfo.Printers, out string _))
                    {
                        printReceiptCallback = PrintDropOffReceipt;
                    }
                    LaunchSummaryScreenAndWait((x) =>
                    SessionSummaryFactory.CreateToolDropOffSessionSummaryVM(mSelectedTools, mInfo, x.Item1, printReceiptCallback, 10, x.Item2));
                }
                finally
                {
                    // The result is null for a clean run, or the chute error the user reported. In
                    // the second case the drop-off has already been recorded.
                    NextTask(mDropChuteErrorInfo);
                }
            });
        }

        /// <summary>
        /// Builds the header lines, links each selected tool to its new in-process record, then
        /// prints the tool details receipt.
        /// </summary>
        private void PrintDropOffReceipt()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.DropOffService_PrintDropOffReceipt, mInfo, () =>
            {
                // The three header lines name the employee, give the local date and time of
                // mEventTime with the location name, and give the item count.
                var receiptLines = new List<string>
                {
                    "Drop off receipt for " + mInfo.CurrentEmployee.DisplayName,
                    mEventTime.ToLocalTime().ToShortDateString() + " " + mEventTime.ToLocalTime().ToShortTimeString() + " at " + mInfo.DeviceLocation.Name,
                    $"{mSelectedTools.Count()} items dropped off"
                };

                foreach (var selectedTool in mSelectedTools)
                {
                    if (selectedTool.IsPersonalTool)
                    {
                        // Personal tools are matched on PersonalToolID and other tools on ToolID.
                        // The first match supplies InProcessId, or null if none matches.
                        selectedTool.InProcessId = mUpdatedToolsInProcess.FirstOrDefault(tip => tip.PersonalToolID == selectedTool.ItemId)?.Id;
                    }
                    else
                    {
                        selectedTool.InProcessId = mUpdatedToolsInProcess.FirstOrDefault(tip => tip.ToolID == selectedTool.ItemId)?.Id;
                    }
                }

                ReceiptMaker.PrintToolDetailsReceipt(mInfo,
                receiptLines,
                mSelectedTools);
            });
        }

        /// <summary>
        /// Gets tool drop off candidates for the selected target employee.
        /// </summary>
        private List<IDropOffToolDisplay> GetDropOffCandidates(IDropOffDeviceService dropOffService)
        {
            // Drops any tool that has a tool-process status. A tool with a null status list is
            // kept, because the comparison is with true.
            var tools = new DbSyncer(mInfo).StreamWcfToolDisplay_DropOffCandidates(mTargetEmployee.Id, mInfo.CurrentEmployee.Id)
                .Where(t => t.Status?.Any((s) => ((ToolStatuses)s.ToolStatus.StatusID).IsToolProcessStatus()) != true)
                .Select((t) => ToolDisplayFactory.CreateDropOffToolDisplay(t, mToolDisplayCache)).Cast<IDropOffToolDisplay>().ToList();

            // Personal tools are added only when the target employee is the logged-in employee,
            // with the same in-process filter.
            if (mTargetEmployee.Id == mCurrentLoggedInInfo.Employee.Id)
            {
                var personalTools = dropOffService.GetPersonalToolDropOffCandidatesList(mTargetEmployee.Id)
                    .Where(pt => pt.Statuses?.Any((s) => s.IsToolProcessStatus()) != true)
                    .Select((pt) => new DropOffPersonalTool(pt, mToolDisplayCache))
                    .Cast<IDropOffToolDisplay>();
                tools.AddRange(personalTools);
            }
            return tools;
        }
    }
}
