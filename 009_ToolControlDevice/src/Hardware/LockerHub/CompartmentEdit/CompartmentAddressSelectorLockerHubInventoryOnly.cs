/*
 * Limits compartment address selection to locker inventory compartments by replacing the base
 * selector's rule for blocked addresses; the rest of Start, including the module check and the
 * picker, runs unchanged.
 */
using ToolControlSystem;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    internal class CompartmentAddressSelectorLockerHubInventoryOnly : CompartmentAddressSelectorLockerHub
    {
        public CompartmentAddressSelectorLockerHubInventoryOnly(IDeviceInfo deviceInfo) : base(deviceInfo)
        {
        }

        /// <summary>
        /// Works from the compartment displays of the hub setup rather than from the module list
        /// passed in, which is not used here; displays without a compartment are skipped.
        /// </summary>
        protected override List<int> GetNotSelectableCompartmentAddresses(List<FxModuleItem> modules)
        {
            // Any compartment that is not a locker inventory compartment is blocked, so only
            // inventory compartments stay selectable.
            return ((mDeviceInfo.HardwareLayer.HardwareInterface as ILockerHubMainHw)?.FxSetup.CompartmentDisplays
                ?.Where(cd => cd.Compartment != null && cd.Compartment.Type != CompartmentTypes.FlexHub_Inventory)
                .Select(cd => cd.Compartment.CompartmentNumber)).ToList();
        }
    }
}
