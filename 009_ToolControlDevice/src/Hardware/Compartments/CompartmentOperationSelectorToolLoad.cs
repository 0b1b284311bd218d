/*
 * Decides what happens when a tool is loaded into a compartment. If the compartment already holds
 * an item, an overlay shows that item with a warning and two choices: confirm, which moves the new
 * tool's home to this device, or pick another item, which cancels. If the compartment is empty,
 * the home transfer runs only when the new tool belongs to another location. Otherwise success is
 * reported at once. Results go back through the callback as a CompartmentOperationSelection:
 * success with no condition, a TaskAborted condition after a transfer error, or a cancel
 * condition.
 */
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Locations;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using System;
using System.Data.Common;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.LockerHub;
using ToolControlSystem.DisplayClasses;
using Database;
using Common;

namespace ToolControlDevice.Hardware.Compartments
{
    public class CompartmentOperationSelectorToolLoad : ICompartmentOperationSelector
    {
        /// <summary>
        /// Supplies the device location, current employee, service access and display context used
        /// by every step below.
        /// </summary>
        readonly IDeviceInfo mDeviceInfo;

        public CompartmentOperationSelectorToolLoad(IDeviceInfo deviceInfo)
        {
            mDeviceInfo = deviceInfo;
        }

        public void Start(WcfCompartment targetCompartment, ToolDisplay existingCompartmentInventory, ToolDisplay newCompartmentInventory,
                          bool supportsDropOffCompartments, bool toolSelectedInsteadOfCompartment,
                          Action<CompartmentOperationSelection> callback)
        {
            // A non-null existing inventory means the compartment is occupied, so the user must
            // confirm before that item is replaced.
            if (existingCompartmentInventory != null)
            {
                // Confirm runs the same home transfer as the empty-compartment path. The second
                // option reports UserCanceledItemSelection with a false flag and a fixed
                // FlexHub_Inventory type instead of the target compartment's type.
                List<ScreenObjectSelectorDisplay> options = new List<ScreenObjectSelectorDisplay>()
                {
                    new ScreenObjectSelectorDisplay(GUIStrings.Confirm, () => ExecuteToolHomeTransfer(targetCompartment, newCompartmentInventory, callback), mDeviceInfo),
                    new ScreenObjectSelectorDisplay(GUIStrings.SelectNewValue, () => callback?.Invoke(new CompartmentOperationSelection(new ConditionInfo(ConditionCodes.UserCanceledItemSelection, ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessVmCompartmentSelected), false,
                                                                                                                                      CompartmentTypes.FlexHub_Inventory, false)), mDeviceInfo),
                };
                // The first warning line depends on whether the user started from a tool or a
                // compartment. A second line is appended according to whether the existing item is
                // issued.
                var warningMessage = toolSelectedInsteadOfCompartment ? GUIStrings.SelectedItemWillLoseCompartmentWarning : GUIStrings.ItemAlreadyAssignedToCompartment;
                if (!existingCompartmentInventory.IsIssued)
                    warningMessage += "\n" + GUIStrings.ItemWillBeIssuedToYou;
                else
                    warningMessage += "\n" + GUIStrings.ItemCurrentlyIssuedAndCannotBeReturnedWarning;
                var newOverlay = new ToolDisplayWithOptionsVM(warningMessage, GUIStrings.ReplaceExistingItemPrompt, mDeviceInfo, existingCompartmentInventory, options, 0, false);
                newOverlay.Launch();
            }
            else
            {
                // A transfer is needed only when the tool's home location differs from this
                // device's. For example, a tool homed at location 12 loaded on a device at
                // location 7 is transferred first, while one already at 7 reports success
                // immediately.
                bool nextStep = newCompartmentInventory.ToolInfo.DeviceLocationID != mDeviceInfo.DeviceLocation.Id;
                if (nextStep)
                    ExecuteToolHomeTransfer(targetCompartment, newCompartmentInventory, callback);
                else
                    callback?.Invoke(new CompartmentOperationSelection(null, true, targetCompartment.Type, false));
            }
        }                        

        /// <summary>
        /// Inside a please-wait screen, it logs in with the current employee's badge and then
        /// launches a responsibility transfer of this single tool from its current location to the
        /// device's location, credited to the current employee. Transfer log text goes to
        /// Log.Write, and completion is handed to OnTransferComplete. If the please-wait work
        /// fails, its error handler forwards the received condition code, tagged with the
        /// transfer-start location.
        /// </summary>
        void ExecuteToolHomeTransfer(WcfCompartment targetCompartment, ToolDisplay newCompartmentInventory, Action<CompartmentOperationSelection> callback)
        {
            var vm = new PleaseWaitVM(() =>
                {
                    mDeviceInfo.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessVmServiceConnectionAttempt,                                                                      
                                                                    () => mDeviceInfo.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, mDeviceInfo.CurrentEmployee.Badge, null), false, true);

                    new ToolResponsibilityTransferVM(mDeviceInfo, new List<int> { newCompartmentInventory.Id }, newCompartmentInventory.ToolInfo.DeviceLocationID, mDeviceInfo.DeviceLocation.Id,
                                                    mDeviceInfo.CurrentEmployee.Id, mDeviceInfo.UserDefinedFieldCache, s => { Log.Write(s); },
                                                    (ToolControlException x) => OnTransferComplete(x, targetCompartment, callback), true).Launch();
                },
                GUIStrings.SendingDataToService, mDeviceInfo, null, ec => callback?.Invoke(new CompartmentOperationSelection(new ConditionInfo(ec, ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessToolTransStart),
                                                                                                                              true, targetCompartment.Type, false)));
            vm.Launch();
        }

        /// <summary>
        /// A null result means the transfer succeeded and reports success for the target
        /// compartment's type. Any exception is shown in an error overlay, and TaskAborted is
        /// reported only after that overlay calls back. If the background task itself fails,
        /// ErrorWhileChangingToolHomeLocation is reported instead.
        /// </summary>
        void OnTransferComplete(ToolControlException result, WcfCompartment targetCompartment, Action<CompartmentOperationSelection> callback)
        {
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessSelectTargetComp, mDeviceInfo,
            () =>
            {
                if (result == null)
                    callback?.Invoke(new CompartmentOperationSelection(null, true, targetCompartment.Type, false));
                else
                {
                    ConditionInfo taskReport = new ConditionInfo(ConditionCodes.TaskAborted, ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessTransferComplete);
                    // The type test only chooses which ErrorMessageOverlayVM constructor receives
                    // the exception. Both branches report the same TaskAborted condition.
                    if (result is ToolControlValidationException validException)
                        new ErrorMessageOverlayVM(validException, mDeviceInfo, () => callback?.Invoke(new CompartmentOperationSelection(taskReport, true, targetCompartment.Type, false))).Launch();
                    else
                        new ErrorMessageOverlayVM(result, mDeviceInfo, () => callback?.Invoke(new CompartmentOperationSelection(taskReport, true, targetCompartment.Type, false))).Launch();
                }
            },
            () => callback?.Invoke(new CompartmentOperationSelection(new ConditionInfo(ConditionCodes.ErrorWhileChangingToolHomeLocation, ConditionLocations.DeviceDisplayLockerHubCompartmentEditProcessSelectTargetComp),
                                                                                           true, targetCompartment.Type, false)));
        }
    }
}
