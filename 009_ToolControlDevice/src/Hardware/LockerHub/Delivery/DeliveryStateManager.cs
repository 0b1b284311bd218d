/*
 * Runs a locker-hub tool delivery as an ordered workflow: the base class steps through the actions
 * from MakeTaskList, and each step ends by calling NextTask, with a ConditionInfo on cancel or
 * failure and with none to go on. Data passes between steps through fields. The service load fills
 * the candidate list and the busy compartments, and the employee and tool pickers narrow the
 * candidates to mSelectedEmployee and mSelectedTools. The door picker sets mCompartmentAddress,
 * and the service update and receipt read all of these. A door found already open puts compartment
 * selection and securing back into the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Common;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.LockerHub;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Printer;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;

namespace ToolControlDevice.Hardware.LockerHub.Delivery
{
    public class DeliveryStateManager : AbstractToolReturnWorkFlow
    {

        private readonly ToolDisplayCache mToolDisplayCache;
        /// <summary>
        /// Tool-in-process records that have a destination employee, are not yet in a compartment
        /// and are the current employee's responsibility, each paired with the display object shown
        /// in the pickers.
        /// </summary>
        private List<(WcfToolInProcess ToolInProcess, IDropOffToolDisplay Tool)> mDeliveryCandidates;
        /// <summary>
        /// Compartment addresses already used by any tool in process at this location; the door
        /// picker blocks these.
        /// </summary>
        private List<int> mCompartmentsNotAvailable;

        private IScreenObject mSelectedEmployee;
        private List<IDropOffToolDisplay> mSelectedTools;
        /// <summary>
        /// Chosen door address, or -1 when the door picker returned no address.
        /// </summary>
        private int mCompartmentAddress;
        

        public DeliveryStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
        }

        protected override List<Action> MakeTaskList()
        {
            // The order matters because each step reads fields set by earlier ones:
            // SelectDeliveryTools filters by mSelectedEmployee, and SecureTool opens
            // mCompartmentAddress.
            return new List<Action> { GetInfoFromService, SelectDeliverToEmployee, SelectDeliveryTools, SelectDeliveryCompartment, SecureTool, RequestWaitingToBeReceivedToolUpdates, FinalUserFeedback };
        }

        #region Task methods

        private void GetInfoFromService()
        {
            // The service calls run behind a wait screen, and TryServiceOp_Exception wraps them
            // with this step's condition location.
            new PleaseWaitVM(() =>
            {
                //Get the tools in process
                LockerHubServiceOperationWrapper.TryServiceOp_Exception(this.mInfo, ConditionLocations.LockerHubDeliveryGetServiceInfo, () =>
                {
                    var service = mInfo.ServiceInterface;
                    var toolsInProcesses = service.ToolsInProcessFilterByLocationIdOrDestLocationId(mInfo.DeviceLocation.Id);
                    // Distinct because several tools in process can share one compartment.
                    mCompartmentsNotAvailable = toolsInProcesses.Where(tip => tip.Compartment != null).Select(tip => tip.Compartment.Value).Distinct().ToList();
                    // The destination-location query runs only if at least one record here has
                    // both a destination employee and a destination location. Otherwise the list
                    // stays empty and the employee picker shows its no-tools text.
                    if (toolsInProcesses.Any(tip => tip.DestEmpId != null && tip.DestLocationId != null))
                    {
                        // A record with no tool object is treated as a personal tool and wrapped
                        // in DropOffPersonalTool; the others are built by ToolDisplayFactory.
                        mDeliveryCandidates = service.ToolsInProcessFilterByDestLocationId(mInfo.DeviceLocation.Id).
                            Where(tip =>
                                 tip.process.DestEmpId != null
                                 && tip.process.Compartment == null //release tools already from a compartment are not deliverable by employee
                                 && tip.process.RespEmpId == mInfo.CurrentEmployee.Id)
                            .Select(x => (x.process, x.tool == null ? (IDropOffToolDisplay)new DropOffPersonalTool(x.personalTool, mToolDisplayCache) : ToolDisplayFactory.CreateDropOffToolDisplay(x.tool, mToolDisplayCache))).ToList();
                    }
                    else
                    {
                        mDeliveryCandidates = new List<(WcfToolInProcess, IDropOffToolDisplay)>();
                    }
                }, true, true);
                NextTask();
            }, GUIStrings.Downloading, mInfo, ConditionLocations.LockerHubDeliveryGetServiceInfo, cancelCallback: () =>
            {
                // Cancelling the wait screen ends this step with ProcessCancelled instead of the
                // plain NextTask above.
                NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.LockerHubDeliveryGetServiceInfo));
            }).Launch();  //Request Data from service
        }

        /// <summary>
        /// Gives the opportunity to select the employee to deliver to
        /// </summary>
        private void SelectDeliverToEmployee()
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubDeliverySelectEmployee, mInfo, ShowEmployeeSelect);
        }

        private void ShowEmployeeSelect()
        {
            var selectTitle = GUIStrings.SelectEmployeeForToolDelivery;
            new MultiItemSelectVM(
                    mInfo,
                    selectTitle,
                    mDeliveryCandidates
                        .GroupBy(tip => tip.ToolInProcess.DestEmpId)
                        .Select(grp => new SelectableScreenObject(grp.First().ToolInProcess.DestEmpId.Value, GetEmployeeStringWithTools(grp))),
                     items =>
                     {
                         // Only the first selected item is used; a null or empty result counts as
                         // a cancel.
                         if (items?.Count > 0)
                         {
                             mSelectedEmployee = items[0];
                             Log.Write($"User selected {mSelectedEmployee.Id}/{mSelectedEmployee.DisplayName}");
                             NextTask();
                         }
                         else
                         {
                             Log.Write("User canceled selection");
                             NextTask(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.LockerHubDeliverySelectEmployee));
                         }

                     }, true, false, false, 3, 2, false, GUIStrings.NoToolsAvaliableForDelivery, HorizontalAlignment.Center, VerticalAlignment.Top, 15).Launch();
            // Publishes a sound request with no sound file, carrying the none-available text when
            // there are no candidates and the picker title otherwise.
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, mDeliveryCandidates.Count == 0 ? GUIStrings.NoneAvailable : selectTitle));
        }

        /// <summary>
        /// Builds the picker label from the employee name, a blank line, then at most five "primary
        /// data / description" lines. For example, 7 tools give the first five joined by ",\n",
        /// then "\n+2" and the Tools text.
        /// </summary>
        private string GetEmployeeStringWithTools(IGrouping<int?, (WcfToolInProcess ToolInProcess, IDropOffToolDisplay Tool)> grp)
        {
            int max = 5;
            var builder = new StringBuilder($"{grp.First().ToolInProcess.DestEmpDisplayName}\n\n");
            var list = new List<string>();
            //build list
            foreach (var tip in grp)
            {
                var tool = tip.Tool;
                list.Add($"{tool.PrimaryGridData} / {tool.ToolDescriptionString}");
            }
            builder.Append(string.Join(",\n", list.Take(max)));
            if (list.Count > max)
            {
                builder.Append($"\n+{list.Count - max} {GUIStrings.Tools}");
            }
            return builder.ToString();
        }

        private void SelectDeliveryTools()
        {
            // Built before the background task, so the picker gets a fixed list of only the chosen
            // employee's tools, sorted by primary grid data.
            var deliveryCandidates = mDeliveryCandidates.Where(tip => tip.ToolInProcess.DestEmpId == mSelectedEmployee.Id).Select(tip => tip.Tool).OrderBy(dropTool => dropTool.PrimaryGridData).ToList();
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockerHubDeliveryToolSelect, mInfo, () =>
            {
                var candidates = deliveryCandidates;
                // First cannot fail here, because the selected employee came from a group of these
                // candidates; this object only carries the employee's id and name for the title.
                var selectedPartBin = new SelectableScreenObject(mSelectedEmployee.Id, mDeliveryCandidates.First(x => x.ToolInProcess.DestEmpId == mSelectedEmployee.Id).ToolInProcess.DestEmpDisplayName,false);
                new ToolDeliverySelectVM(
                    mInfo,
                    candidates,
                    true,
                    selectedPartBin, t =>
                    {
                        // A null result from cancel and an empty selection both count as zero, and
                        // both cancel the workflow.
                        var count = t?.Count() ?? 0;
                        Log.Write($"User selected {count} tools");
                        mSelectedTools = t;
                        NextTask(count == 0 ? new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.LockerHubDeliveryToolSelect) : null);
                    }, 15).Launch();
            });
        }

        private void SelectDeliveryCompartment()
        {
            var hw = mInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw;
            // Blocks every module with an address above 0 that is either not a delivery candidate
            // or already in use; address 0 never enters the list. If the hardware interface is not
            // ILockerHubMainHw, the list is null.
            var notSelectableAddresses = hw ?.FxSetup.CompartmentDisplays
                .Where(cd => cd.Module.Address > 0 && (cd.IsDeliveryCandidate() == false || mCompartmentsNotAvailable.Contains(cd.Module.Address))) //module address must be greater than 0, deliveryCandidates and compartments not in use are selectable
                .Select(cd => cd.Module.Address)
                .ToList();
            DoorOperations.LedIndicateAvailableDoors(mInfo, notSelectableAddresses, () =>
            {
                new FxDoorPickerVM(mInfo,
                    selectedDoorAddress =>
                    {
                        Log.Write($"selected door address: {selectedDoorAddress}");
                        // A null pick becomes -1, which cancels the workflow.
                        mCompartmentAddress = selectedDoorAddress ?? -1;
                        NextTask(mCompartmentAddress == -1 ? new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.LockerHubDeliveryDoorSelect) : null);
                    }, GUIStrings.Select + ": " + GUIStrings.DeliveryCompartment, true, notAvailableAddresses: notSelectableAddresses, null, false, 15).Launch();  //set selectable locations
            });
        }
        
        private void SecureTool()
        {
            // Lights the chosen compartment's LED first, then opens the door and monitors it; the
            // listed cancel reasons are the errors the user may pick from.
            DoorOperations.LedIndicateOpenDoor(mInfo, mCompartmentAddress, () =>
            {
                DoorOperations.OpenDoorAndMonitor(
                    info: mInfo,
                    doorAddress: mCompartmentAddress,
                    waitMessage: GUIStrings.SecureToolToDeliver,
                    selectableErrors: new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.Alarm, FxDoorOperationCancelReasons.OpenStatusMismatch, FxDoorOperationCancelReasons.WaitAndCloseTimeOut, FxDoorOperationCancelReasons.CancelProcess },
                    callback: r =>
                    {
                        // The door was already open. Compartment selection and securing are put at
                        // the front of the current task list, in that order, so that after the
                        // user closes the door a compartment is chosen again and then opened.
                        if (r == ConditionCodes.FxDoorOpenedBeforeOperationStarted)
                        {
                            var taskList = GetCurrentTaskList();
                            taskList.Insert(0, SelectDeliveryCompartment);
                            taskList.Insert(1, SecureTool);
                            AlterTaskList(taskList);
                            // Success lets the workflow continue into the re-inserted steps
                            // instead of ending it.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.CloseDoor, ConditionCodes.Success, ConditionLocations.LockerHubDeliveryOpenDoor_1PopulateTask);
                        }
                        else if(r == ConditionCodes.ProcessCancelled)
                        {
                            // On cancel the user must still close the door before the workflow
                            // ends with ProcessCancelled.
                            MakeUserCloseDoorThenProceed(mCompartmentAddress, GUIStrings.CloseDoor, ConditionCodes.ProcessCancelled, ConditionLocations.LockerHubDeliveryCloseDoor_2Canceled);
                        }
                        else
                        {
                            // Any other result is passed on unchanged as the step's condition.
                            NextTask(new ConditionInfo(r, ConditionLocations.LockerHubDeliveryCloseDoor_2Canceled));
                        }
                    });
            });
        }

        private void RequestWaitingToBeReceivedToolUpdates()
        {

            new PleaseWaitVM(() =>
        {
            LockerHubServiceOperationWrapper.TryServiceOp_Exception(mInfo, ConditionLocations.LockerHubDeliveryToolWaitReceivedService, () =>
            {
                //Update InProcessId on selected tools
                foreach (var selected in mSelectedTools)
                {
                    // Matches on both IsPersonalTool and ItemId, so a personal tool and a regular
                    // tool with the same item id stay apart. Each selected tool came from
                    // mDeliveryCandidates, so a match exists. The id is written onto the display
                    // object, which the service call below reads.
                    var inProcessId = mDeliveryCandidates.First(c => c.Tool.IsPersonalTool == selected.IsPersonalTool && c.Tool.ItemId == selected.ItemId).ToolInProcess.Id;
                    selected.InProcessId = inProcessId;
                }
                var service = mInfo.ServiceInterface;
                // Registers the selected in-process ids as waiting in the chosen compartment for
                // the chosen employee.
                service.ToolsWaitingToBeReceived(mCompartmentAddress, mSelectedEmployee.Id, mSelectedTools.Select(u => u.InProcessId.Value).ToList()); //inprocessid guaranteed not to be null
                NextTask();
            }, true, true);
        }, GUIStrings.Downloading, mInfo, ConditionLocations.LockerHubDeliveryToolWaitReceivedService, onCancel: condition =>
        {
            // Cancelling this wait screen passes the condition to the base class's service error
            // handling.
            ServiceExceptionHandler(condition, ConditionLocations.LockerHubDeliveryToolWaitReceivedService);
        }).Launch();  //Request Data from service
        }

        private void FinalUserFeedback()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LockerHubDeliveryFinalUserFeedback, mInfo, ShowSummaryAndWait);
            // The workflow moves on only after the exception handler returns from the summary
            // display.
            NextTask();
        }

        private void ShowSummaryAndWait()
        {
            Action printReceiptCallback = null;
            // The print action is wired only when a supported printer is found; otherwise a null
            // callback is passed.
            if (ReceiptMaker.IsPrintSupported(mInfo.Printers, out var _))
            {
                printReceiptCallback = () => PrintDeliveryReceipt();
            }
            LaunchSummaryScreenAndWait(funcs => SessionSummaryFactory.CreateToolDeliverySessionSummaryVM(mSelectedTools, mInfo, funcs.Item1, printReceiptCallback, 10, funcs.Item2));
        }

        private void PrintDeliveryReceipt()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.LockerHubDeliveryPrintReceipt, mInfo, () =>
            {
                // The time is taken in UTC and shown in local time on the receipt's second line.
                var time = DateTime.UtcNow;
                var strings = new List<string>
            {
                $"Delivery receipt for {mInfo.CurrentEmployee.DisplayName}",
                time.ToLocalTime().ToShortDateString() + " " + time.ToLocalTime().ToShortTimeString() + " at " + mInfo.DeviceLocation.Name,
                $"{mSelectedTools.Count} items delivered for {mSelectedEmployee.DisplayName}"
            };
                ReceiptMaker.PrintToolDetailsReceipt(mInfo, strings, mSelectedTools);
            });
        }

        #endregion
    }
}
