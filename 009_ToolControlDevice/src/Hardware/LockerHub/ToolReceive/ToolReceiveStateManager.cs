/*
 * Runs the locker tool-receive workflow as an ordered list of tasks, each moving on by calling
 * NextTask, or by passing a ConditionInfo when something goes wrong. It first downloads the
 * in-process tools bound for the current employee at this location and groups them by compartment.
 * The user then picks compartments, those doors are opened, and their LEDs and on-screen
 * backgrounds are kept in step until the doors close. Last, the service is told which tools were
 * received and a summary screen is shown, with an optional printed receipt. Later tasks read
 * fields that earlier tasks set, so the task order matters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

using Common;
using GuiShared;
using GuiShared.ViewModels;
using Database.DisplayClasses;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

using ToolControlGUI;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;

using ToolControlDevice.LockerHub;
using ToolControlDevice.Hardware.LockerHub.FxLocker;

namespace ToolControlDevice.Hardware.LockerHub.ToolReceive
{
    public class ToolReceiveStateManager :
        AbstractToolReturnWorkFlow
    {
        private readonly ToolDisplayCache mToolDisplayCache;

        private List<CompartmentToolDisplay> mToolReceiveCandidates;

        private List<CompartmentToolDisplay> mSelectedTools;

        private List<IDropOffToolDisplay> mToolDetailsForReceipt;

        public ToolReceiveStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
        }

        /// <summary>
        /// mToolReceiveCandidates is filled by the first task, and mSelectedTools by the second.
        /// The last three tasks read mSelectedTools, so reordering the list would leave them with
        /// unset data.
        /// </summary>
        protected override List<Action> MakeTaskList() =>
            new List<Action>
            {
                GetInfoFromService,
                SelectCompartmentToolsToReceive,
                GrantAccessToToolsAndWaitForDoorClose,
                RequestReceiveToolUpdates,
                FinalUserFeedback,
            };

        private void GetInfoFromService()
        {
            new PleaseWaitVM(() =>
            {
                // Use wrapper without the device down handler so we can pass ConditionCodes.MachineControllerFxServiceDown
                mInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.ToolReceive_GetInfoFromService, () =>
                {
                    // Keeps entries whose first item is addressed to the current employee and has
                    // a compartment, then makes one CompartmentToolDisplay per compartment. In it,
                    // entries with a non-null Item2 become tool pairs and those with a non-null
                    // Item3 become personal-tool pairs. Example: three entries in compartment 4,
                    // two with Item2 and one with Item3, give one display with two tool pairs and
                    // one personal pair.
                    mToolReceiveCandidates = mInfo.ServiceInterface.ToolsInProcessWithToolFilterByLocationId(mInfo.DeviceLocation.Id)
                        .Where(tip => tip.Item1.DestEmpId == mInfo.CurrentEmployee.Id && tip.Item1.Compartment != null)
                        .GroupBy(tip => tip.Item1.Compartment)
                        .Select(tip => new CompartmentToolDisplay(tip.Key.Value, tip.Where(t => t.Item2 != null).Select(t => (t.Item1, t.Item2)).ToList(), tip.Where(t => t.Item3 != null).Select(t => (t.Item1, t.Item3)).ToList()))
                        .OrderBy(c => c.Compartment)
                        .ToList();
                }, false, true);
                // Runs inside the wait action after the service call, so the workflow only moves
                // on once the download attempt is over. A failure of the wait itself goes through
                // the final lambda, which reports the service as down.
                NextTask();
            }, GUIStrings.Downloading, mInfo, ConditionLocations.ToolReceive_GetInfoFromService, null, false, () => NextTask(new ConditionInfo(ConditionCodes.MachineControllerFxServiceDown, ConditionLocations.ToolReceive_GetInfoFromService)))
                .Launch();
        }

        private void SelectCompartmentToolsToReceive()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ToolReceive_SelectCompartmentToolsToReceive, mInfo, () =>
            {
                new CompartmentToolSelectVM(mToolReceiveCandidates, mInfo, t =>
                {
                    // A null or empty selection counts as zero, and zero ends the workflow as
                    // ProcessCancelled.
                    int toolCount = t?.Count() ?? 0;
                    Log.Write($"User selected {toolCount} tools");

                    mSelectedTools = t;
                    NextTask(toolCount != 0 ? null : new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ToolReceive_SelectCompartmentToolsToReceive));
                }, true)
                .Launch();
            });
        }

        private void GrantAccessToToolsAndWaitForDoorClose()
        {
            var alertColor = (System.Windows.Media.Color)Application.Current.FindResource("StdAlertColor");
            _ = (System.Windows.Media.Color)Application.Current.FindResource("StdWarningColor");
            var okayColor = (System.Windows.Media.Color)Application.Current.FindResource("StdOkayColor");
            var doorClosedBrush = FxLockerVM.GetBrush((okayColor, okayColor));
            var doorOpenBrush = FxLockerVM.GetBrush((alertColor, alertColor));
            // The compartment numbers of the chosen groups serve as the door addresses for both
            // the LED and the door calls.
            var doorAddresses = mSelectedTools.Select(t => t.Compartment).ToList();
            // All chosen doors first get red fast-blinking LEDs, and the doors are opened and
            // watched only in this call's completion callback.
            Hardware.LockerHub.FxLocker.DoorOperations.SetLeds(mInfo, doorAddresses, Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink, Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink, () =>
            {
                var stationAvailability = mInfo;
                List<FxDoorOperationCancelReasons> cancelReasons = new List<FxDoorOperationCancelReasons>
                {
                    FxDoorOperationCancelReasons.CancelProcess,
                    FxDoorOperationCancelReasons.AutomaticOpenDoorTimeoutExceeded,
                };
                // The update callback returns false right after it calls NextTask, and true when
                // there is neither an error nor success yet.
                DoorOperations.OpenDoorsAndMonitor(stationAvailability, doorAddresses, GUIStrings.CollectToolsAndCloseAllDoors, (update, doorHighlighter) =>
                {
                    // Update the door highlighting to show the open doors.
                    if (update.OpenDoors is List<int> openDoors)
                    {
                        var doorBackgroundIsChanged = false;
                        // Update the group selection highlighting (if needed)
                        doorHighlighter.CheckForAutoSelectedGroupUpdate(openDoors);
                        // Update the LEDs and the door backgrounds
                        using (var resetEvent = new System.Threading.ManualResetEvent(false))
                        {
                            // An open door gets the alert brush and red blinking LEDs, and a
                            // closed one gets the okay brush and solid green. Example: doors [3,
                            // 5] with openDoors [5] give door 3 green and door 5 red.
                            doorAddresses.ForEach(door =>
                            {
                                // Update the indicator LEDs
                                var doorBackground = doorOpenBrush;
                                var drawerLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                                var indicatorLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.RedFastBlink;
                                if (openDoors?.Contains(door) != true)
                                {
                                    doorBackground = doorClosedBrush;
                                    drawerLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.GreenSolid;
                                    indicatorLedState = Hardware.CommandsDralaNix.LedStatesDralaNix.GreenSolid;
                                }
                                // The |= keeps a record of whether any background really changed,
                                // so the grouped selectors are only refreshed when one did.
                                doorBackgroundIsChanged |= doorHighlighter.SetDoorBackgroundBrush(door, doorBackground);
                                Hardware.LockerHub.FxLocker.DoorOperations.SetLeds(mInfo, door, drawerLedState, indicatorLedState, () => resetEvent.Set());
                                // Wait for the LED Bus operation to complete before starting the next LED Bus operation
                                resetEvent.WaitOne();
                                // The event must be reset, or the next door's WaitOne would return
                                // at once before its own LED update finished.
                                resetEvent.Reset();
                            });
                        }
                        // Update the grouped button selectors (if needed)
                        if (doorBackgroundIsChanged)
                        {
                            doorHighlighter.ContentVM?.UpdateGroupedButtonSelectors();
                        }
                    }
                    // Check the update state and decide how to proceed
                    if (update.UserReportedError != FxDoorOperationCancelReasons.NoError)
                    {
                        // Go to the next task to handle the user reported problem
                        NextTask(new ConditionInfo(update.UserReportedCondition, ConditionLocations.ToolReceive_GrantAccessToToolsAndWaitForDoorClose));
                        return false;
                    }
                    if (update.TaskSuccessful)
                    {
                        NextTask();
                        return false;
                    }
                    return true;
                }, cancelReasons);
            }, Hardware.CommandsDralaNix.LedStatesDralaNix.Off, Hardware.CommandsDralaNix.LedStatesDralaNix.Off);
        }

        private void RequestReceiveToolUpdates()
        {
            new PleaseWaitVM(() =>
            {
                LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.ToolReceive_RequestReceiveToolUpdates, () =>
                {
                    // Sends the IDs of every regular tool and every personal tool in the chosen
                    // compartments as two separate lists.
                    mInfo.ServiceInterface.ReceiveTools(mSelectedTools.SelectMany(t => t.GetTools()).Select(t => t.Tool.ID).ToList(), mSelectedTools.SelectMany(t => t.GetPersonalTools()).Select(t => t.Id).ToList());
                    // NextTask is called only after ReceiveTools returns inside the wrapper.
                    NextTask();
                }, true, true);
            }, GUIStrings.Downloading, mInfo, ConditionLocations.ToolReceive_RequestReceiveToolUpdates, null, false, null)
                .Launch();
        }

        private void FinalUserFeedback()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolReceive_FinalUserFeedback, mInfo, () =>
            {
                var toolList = new List<WcfToolDisplay>();
                var personalToolList = new List<WcfPersonalTool>();
                foreach (var c in mSelectedTools)
                {
                    toolList.AddRange(c.GetTools());
                    personalToolList.AddRange(c.GetPersonalTools());
                }
                    
                // Print support
                Action printReceiptCallback = null;
                // Receipt details are built only when a printer supports receipts, and
                // ToolReceivePrintReceipt depends on them having been set here.
                if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out string deviceName))
                {
                    mToolDetailsForReceipt = mSelectedTools.SelectMany(mst => mst.GetReceiptDetailsList(mToolDisplayCache)).ToList();
                    // The item count is regular plus personal tools, so two tools and one personal
                    // tool print "3 items received".
                    printReceiptCallback = () => ToolReceivePrintReceipt(toolList.Count + personalToolList.Count);
                }

                // Perform service operation
                LaunchSummaryScreenAndWait(x =>
                    SessionSummaryFactory.CreateToolReceiptSessionSumaryVM(toolList, mInfo, personalToolList.Count, x.Item1, printReceiptCallback, 10, x.Item2));
            });
            // NextTask is called after the handler block rather than inside it.
            NextTask();
        }

        private void ToolReceivePrintReceipt(int itemCount)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ToolReceive_ToolReceivePrintReceipt, mInfo, () =>
            {
                // The time is taken once in UTC and converted to local time, so the date and the
                // time come from the same instant.
                var receiptTime = DateTime.UtcNow;
                List<string> receiptHeader = new List<string>
                {
                    "Tool received receipt for " + mInfo.CurrentEmployee.DisplayName,
                    $"{receiptTime.ToLocalTime().ToShortDateString()} {receiptTime.ToLocalTime().ToShortTimeString()} at {mInfo.DeviceLocation.Name}",
                    $"{itemCount} items received",
                };
                ReceiptMaker.PrintToolDetailsReceipt(mInfo, receiptHeader, mToolDetailsForReceipt);
            });
        }
    }
}
