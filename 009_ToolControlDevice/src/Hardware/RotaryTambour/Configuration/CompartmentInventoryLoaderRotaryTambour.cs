/*
 * Loads a tool into one compartment of a rotary tambour device. It shows a loading overlay for the
 * tool, runs a door transaction on the target compartment, and hands the transaction's result back
 * as a ConditionInfo. The user's error-reporting choices are built from a list of cancel reasons.
 * DiagnosticsCallbackHandler changes the overlay's instructions for whichever reason is picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database.DisplayClasses;
using GuiShared;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.FxLocker;

using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class CompartmentInventoryLoaderRotaryTambour : ICompartmentInventoryLoader
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly RotaryTambourHardware mHardware;
        private readonly ToolDisplayCache mToolDisplayCache;
        /// <summary>
        /// Compartment whose door is opened and whose number is shown in the overlay title.
        /// </summary>
        private readonly int mTargetCompartmentAddress;
        private readonly ToolDisplay mToolBeingLoaded;

        public CompartmentInventoryLoaderRotaryTambour(IDeviceInfo deviceInfo,
            ToolDisplayCache toolDisplayCache, RotaryTambourHardware rotaryTambourHardware, 
            int targetCompartmentAddress, ToolDisplay toolBeingLoaded)
        {
            mDeviceInfo = deviceInfo;
            mToolDisplayCache = toolDisplayCache;
            mHardware = rotaryTambourHardware;
            mTargetCompartmentAddress = targetCompartmentAddress;
            mToolBeingLoaded = toolBeingLoaded;
        }

        #region ICompartmentInventoryLoader members

        /// <summary>
        /// The callback runs once, after DoorTransactionWaitForResult has returned its result, so
        /// the caller only hears back when the door transaction is over.
        /// </summary>
        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {
            //Set up cancel options
            var cancelOptions = new List<FxDoorOperationCancelReasons>
            {
                FxDoorOperationCancelReasons.ItemErrorUserAborted,
                FxDoorOperationCancelReasons.FunctionFullNameUserAborted,
            };
            // Example: with allowUserManualCancel false, only FunctionFullNameUserAborted is
            // offered to the user.
            if (!allowUserManualCancel)
            {
                //Remove cancel due to next item/quit vend request if requested, as opposed to it being available whenever load new inventory is called
                cancelOptions.Remove(FxDoorOperationCancelReasons.ItemErrorUserAborted);
            }

            // This VM is shared by the overlay, which calls its ShowUserErrorReportingOptions, and
            // by the door transaction.
            var userErrorReporting = new FxUserErrorReportingVM(mDeviceInfo, cancelOptions);

            // The title joins the loading text with the compartment number string. The
            // instructions put the bin prompt, the status hint and the close-door request on
            // separate lines.
            var vendOverlay = new ToolConfirmAndStatusChangeVM(mToolBeingLoaded, mDeviceInfo, mToolDisplayCache, mDeviceInfo.CurrentEmployeePermissionsAtDevice.ToArray(), null, 0,
                GUIStrings.LoadingNewInventory
                + @" " + WcfCompartment.CompartmentNumberToString(mTargetCompartmentAddress), GUIStrings.BinLoadPrompt + "\n" + GUIStrings.SetStatusIfNeeded
                + "\n" + GUIStrings.CloseDoor, false, null, userErrorReporting.ShowUserErrorReportingOptions);
            vendOverlay.Launch();
            // The overlay, the error-reporting VM and DiagnosticsCallbackHandler are all passed
            // into the transaction; only its Result is kept.
            var result = TambourOperations.DoorTransactionWaitForResult(mTargetCompartmentAddress, mDeviceInfo, mHardware, userErrorReporting,
                vendOverlay, DiagnosticsCallbackHandler);
            callback?.Invoke(new ConditionInfo(result.Result, ConditionLocations.CompartmentInventoryLoaderRotaryTambourStart));
        }

        #endregion

        /// <summary>
        /// Turns a chosen cancel reason into the instruction shown on the overlay, setting both the
        /// secondary instructions and a popup message to the same text.
        /// </summary>
        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason, 
            ToolConfirmAndStatusChangeVM displayOverlay)
        {
            switch (reason)
            {
                case FxDoorOperationCancelReasons.ItemErrorUserAborted:
                    displayOverlay.SecondaryInstructions = GUIStrings.ReturnToolAndCloseDoor;
                    displayOverlay.ShowOverlayMessage(GUIStrings.ReturnToolAndCloseDoor);
                    break;
                case FxDoorOperationCancelReasons.FunctionFullNameUserAborted:
                    displayOverlay.SecondaryInstructions = GUIStrings.CloseDoor;
                    displayOverlay.ShowOverlayMessage(GUIStrings.CloseDoor);
                    break;
                // Only the two reasons placed in the cancel list are handled; any other reason
                // throws.
                default:
                    throw new NotImplementedException(reason.ToString());
            }
        }
    }
}
