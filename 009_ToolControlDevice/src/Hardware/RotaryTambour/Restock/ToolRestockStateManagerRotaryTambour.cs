/*
 * Adapts the locker-hub restock flow to the rotary tambour. Compartments whose numbers count as
 * flex hub go through the base locker-hub path. Other compartments run a tambour door transaction
 * that waits for its result, which is reported under the tambour restock location. While that
 * transaction runs, a diagnostics callback turns a manual-tool-removed report or a no-error report
 * into a prompt to remove items and close the door.
 */
using System;
using System.Collections.Generic;

using Database.DisplayClasses;
using static ToolControlDevice.Hardware.LockerHub.Events;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Restock
{
    public class ToolRestockStateManagerRotaryTambour : ToolRestockStateManagerLockerHub
    {

        private readonly RotaryTambourHardware mHardware;
        public ToolRestockStateManagerRotaryTambour(IDeviceInfo info, ToolDisplayCache toolDisplayCache, RotaryTambourHardware hardware)
            : base(info, toolDisplayCache)
        {
            mHardware = hardware;
        }
        /// <summary>
        /// Only the manual-tool-removed reason is listed as a supported user error, for every
        /// compartment number, flex-hub ones included.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetRestockBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.CancelByCustomerManualToolRemoved };
        }

        protected override ConditionInfo RestockBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress))
            {
                return base.RestockBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
            }
            // DiagnosticsCallbackHandler is passed in, so reasons raised during the wait are
            // routed to the overlay handling below. Only info.Result is kept from the transaction.
            var info = TambourOperations.DoorTransactionWaitForResult(compartmentAddress, mInfo, mHardware, mDiagnosticsHandler, statusConfirmVM, DiagnosticsCallbackHandler);
            return new ConditionInfo( info.Result, ConditionLocations.RotaryTambourRestock);
        }
        
        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason, ToolConfirmAndStatusChangeVM displayOverlay)
        {
            if (reason == FxDoorOperationCancelReasons.CancelByCustomerManualToolRemoved || 
                reason == FxDoorOperationCancelReasons.NoError)
            {
                // The same text is set as secondary instructions and shown as the overlay message.
                displayOverlay.SecondaryInstructions = GUIStrings.RemoveItemsAndCloseDoor;
                displayOverlay.ShowOverlayMessage(GUIStrings.RemoveItemsAndCloseDoor);
                return;
            }
            // Any reason other than the two above throws NotImplementedException carrying the
            // reason's name.
            throw new NotImplementedException(reason.ToString());
        }
    }
}
