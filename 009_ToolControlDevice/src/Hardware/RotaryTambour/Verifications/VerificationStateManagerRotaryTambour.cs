/*
 * Rotary tambour version of the verification door steps. When a compartment was opened and the
 * target address is set and is not flex hub, both the open step and the open-and-close step start
 * a fetch-and-access operation on the tower holding that bin. The two steps differ only in the
 * prompt shown. Otherwise each step falls back to the base behaviour. The fetch result goes to
 * NextTask, which advances the verification.
 */
using Common;

using ToolControlDevice.Hardware.LockerHub.Verifications;
using static ToolControlDevice.Hardware.LockerHub.Events;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using static ToolControlDevice.Hardware.RotaryTambour.Operations.BinFetcher;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Verifications
{
    public class VerificationStateManagerRotaryTambour : VerificationStateManager
    {
        private readonly RotaryTambourHardware mHardware;

        public VerificationStateManagerRotaryTambour(RotaryTambourHardware hw, IDeviceInfo info) 
            : base(info)
        {
            mHardware = hw;

        }

        protected override bool CheckForUnexpectedOpenDoorsAtStart => base.CheckForUnexpectedOpenDoorsAtStart;

        protected override void HardwareSpecificDoorOpen()
        {
            if (mCompartmentWasOpened && mTargetCompartmentAddress.HasValue && !WcfCompartment.IsCompartmentNumberFlexHub(mTargetCompartmentAddress.Value))
            {
                // The tower is looked up from the target bin address, and the prompt asks the user
                // to remove items and close the door.
                new BinFetchAndAccess(mInfo, mHardware?.HardwareLayer.GetTowerInterfaceForBinAddress(mTargetCompartmentAddress.Value), new RotaryTambourBin(mTargetCompartmentAddress.Value), OnBinFetcherResult, GUIStrings.RemoveItemsAndCloseDoor).Start();
            }
            else
            {
               base.HardwareSpecificDoorOpen();
            }
        }

        private void OnBinFetcherResult(ConditionInfo info)
        {
            // Every fetch result, success or failure, is handed on, with true passed as the second
            // argument.
            NextTask(info, true);
        }

        protected override void HardwareSpecificDoorOpenAndClose()
        {
            if (mCompartmentWasOpened && mTargetCompartmentAddress.HasValue && !WcfCompartment.IsCompartmentNumberFlexHub(mTargetCompartmentAddress.Value))
            {
                // Same as the open step, but the prompt asks the user to return the tool and close
                // the door.
                new BinFetchAndAccess(mInfo, mHardware?.HardwareLayer.GetTowerInterfaceForBinAddress(mTargetCompartmentAddress.Value), new RotaryTambourBin(mTargetCompartmentAddress.Value), OnBinFetcherResult, GUIStrings.ReturnToolCloseDoor).Start();
            }
            else
            {
                base.HardwareSpecificDoorOpenAndClose();
            }
        }
    }
}
