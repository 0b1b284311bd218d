/*
 * Lets a user pick one locker hub compartment by its door address. Start reads the module list
 * from the hub setup and blocks the addresses that cannot switch mode. It then lights the LEDs of
 * the doors that stay available and, once that finishes, opens a door picker. The picked address,
 * or a cancellation, goes to the caller's callback together with whether a change to drop-off is
 * allowed. Subclasses change which addresses are blocked by overriding
 * GetNotSelectableCompartmentAddresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.LocalizedText.GUIStrings;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    public class CompartmentAddressSelectorLockerHub : ICompartmentAddressSelector
    {
        /// <summary>
        /// Protected so that subclasses can read the hub hardware setup when they build their own
        /// blocked list.
        /// </summary>
        protected readonly IDeviceInfo mDeviceInfo;

        public CompartmentAddressSelectorLockerHub(IDeviceInfo deviceInfo)
        {
            mDeviceInfo = deviceInfo;
        }

        public void Start(Action<CompartmentAddressSelection> callback)
        {
            // The hardware interface is cast to ILockerHubMainHw; if it is another type or has no
            // FxSetup, modules is null and the check below throws instead of opening the picker.
            var modules = (mDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup?.SetupInfo.GetListOfModuleItems().ToList();
            if (modules == null || modules.Count == 0)
            {
                throw new ToolControlException(new ToolControlSystem.ConditionInfo(ConditionCodes.FailedToRetrieveModules, ConditionLocations.CompartmentAddressSelectorLockerHub1));
            }

            // Changing a compartment to drop-off is offered only when the hub has a drop-off tag
            // drawer to hand out bag tags.
            var validToChangeToDropOff = (modules.Any(m => m.ItemType == FxModuleItemTypes.BagTagDrawer));
            var notSelectableAddresses = GetNotSelectableCompartmentAddresses(modules);
            // The picker is launched only inside the completion delegate, so the door LEDs are set
            // before any choice can be made.
            DoorOperations.LedIndicateAvailableDoors(mDeviceInfo, notSelectableAddresses,
                () =>
                {
                    new FxDoorPickerVM(mDeviceInfo,
                        (selectedDoorAddress) =>
                        {
                            Log.Write($"selected door address: {selectedDoorAddress}");
                            // A null selection means the picker was dismissed, so it is mapped to
                            // -1 and reported as ProcessCancelled rather than as an address.
                            int highlightedAddress = selectedDoorAddress ?? -1;
                            // For example, picking door 12 gives a selection with address 12, the
                            // drop-off flag computed above and false as its third argument.
                            callback(highlightedAddress == -1
                                    ? new CompartmentAddressSelection(new ToolControlSystem.ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.CompartmentAddressSelectorLockerHub1))
                                    : new CompartmentAddressSelection(highlightedAddress, validToChangeToDropOff, false));
                                },
                            Select + ": " + Compartment,
                            true,
                            notSelectableAddresses,
                            null,
                            true,
                            15)
                    .Launch();
                });
        }

        /// <summary>
        /// Blocks every module address whose item type does not support a mode toggle. Items with
        /// an address of zero or below are left out of the list entirely, so they are never blocked
        /// here.
        /// </summary>
        protected virtual List<int> GetNotSelectableCompartmentAddresses(List<FxModuleItem> modules)
        {
            return modules
                .Where(item => !item.ItemType.SupportsModeToggle() && item.Address > 0)
                .Select(item => item.Address)
                .ToList();
        }
    }
}
