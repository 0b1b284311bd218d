/*
 * Chooses which compartment-address flow to run when editing compartments. A preselected address
 * is passed straight to the callback with no UI. Otherwise the device's hardware layer is checked
 * for locker hub compartment displays and for rotary tambour hardware. When both exist, a
 * two-button dialog lets the user choose; when one exists, its flow starts directly; when neither
 * exists, NoAvailableCompartments is reported. Each flow hands the same callback to a
 * hardware-specific selector, so that selector's result reaches the original caller.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Compartments
{
    public class CompartmentEditAddressSelector
        : ICompartmentAddressSelector
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly int? mPreselectedCompartmentAddress;

        public CompartmentEditAddressSelector(IDeviceInfo deviceInfo, int? preselectedCompartmentAddress = null)
        {
            this.mDeviceInfo = deviceInfo;
            this.mPreselectedCompartmentAddress = preselectedCompartmentAddress;
        }

        /// <summary>
        /// Gives false when the hardware layer is null or its interface is any type other than
        /// RotaryTambourHardware.
        /// </summary>
        protected bool HasRotaryTambourCompartments()
        {
            var hardware = mDeviceInfo.HardwareLayer?.HardwareInterface as RotaryTambourHardware;
            return hardware != null;
        }

        /// <summary>
        /// Returns null when the layer is missing, the interface is not an ILockerHubMainHw, or
        /// FxSetup is null.
        /// </summary>
        protected List<CompartmentDisplay> GetLockerHubCompartments()
        {
            return (mDeviceInfo.HardwareLayer?.HardwareInterface as ILockerHubMainHw)?.FxSetup?.CompartmentDisplays;
        }

        public void Start(Action<CompartmentAddressSelection> callback)
        {
            if (mPreselectedCompartmentAddress != null)
            {
                // The early return skips all hardware checks and dialogs.
                callback?.Invoke(new CompartmentAddressSelection(mPreselectedCompartmentAddress.Value, false));
                return;
            }
            // A null list makes the lifted comparison null > 0 evaluate to false, so it counts as
            // having no doors.
            var doorsExist = GetLockerHubCompartments()?.Count > 0;
            var tambourExist = HasRotaryTambourCompartments();
            if (doorsExist && tambourExist)
            {
                var optionList = new List<ScreenObjectSelectorDisplay>
                {
                    new ScreenObjectSelectorDisplay("*Flexhub", ()=>
                    {
                        Prompt4PrecisionOperation();
                    },mDeviceInfo),
                    new ScreenObjectSelectorDisplay("*Vortex", ()=>
                    {
                        PromptToAddOrUpdateRotaryTambourCompartment();
                    },mDeviceInfo)
                };
                // Dismissing the type dialog reports CompartmentDeleteConfirmFalse at
                // CompartmentSelectStart instead of choosing a flow.
                new DialogMultiButtonVM(mDeviceInfo, "*Select compartment type", optionList, true,
                    () => callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.CompartmentDeleteConfirmFalse, ConditionLocations.CompartmentSelectStart))), 0).Launch();
            }
            else if (doorsExist)
            {
                Prompt4PrecisionOperation();
            }
            else if (tambourExist)
            {
                PromptToAddOrUpdateRotaryTambourCompartment();
            }
            else
            {
                callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.NoAvailableCompartments, ConditionLocations.CompartmentSelectStart, "no available compartments")));
            }

            // Local functions capture callback and mDeviceInfo, and C# allows calling them above
            // their declaration.
            void Prompt4PrecisionOperation()
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelectLockerHubFailed, mDeviceInfo, () =>
                {
                    // The locker hub selector receives the caller's callback directly; a failure
                    // reports CantUseCompartmentOperation at CompartmentSelectLockerHubFailed.
                    new LockerHub.CompartmentEdit.CompartmentAddressSelectorLockerHub(mDeviceInfo).Start(callback);
                },
                    () => callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.CantUseCompartmentOperation, ConditionLocations.CompartmentSelectLockerHubFailed))));
            }

            void PromptToAddOrUpdateRotaryTambourCompartment()
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompartmentSelectRotaryTambour, mDeviceInfo, () =>
                {
                    // The tambour selector also receives the caller's callback; its failure path
                    // uses the CompartmentSelectRotaryTambour location.
                    new CompartmentEditAddressSelectorRotaryTambour(mDeviceInfo, null).Start(callback);
                },
                    () => callback?.Invoke(new CompartmentAddressSelection(new ConditionInfo(ConditionCodes.CantUseCompartmentOperation, ConditionLocations.CompartmentSelectRotaryTambour))));
            }
        }
    }
}
