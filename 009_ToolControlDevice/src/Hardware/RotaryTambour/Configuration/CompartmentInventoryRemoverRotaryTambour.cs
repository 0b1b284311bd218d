/*
 * Runs the door transaction that lets a user take the current tool out of one rotary tambour
 * compartment. Start builds an error-reporting model whose cancel options depend on the caller's
 * flag. It then opens a status overlay without waiting on it and calls
 * TambourOperations.DoorTransactionWaitForResult, which returns the transaction outcome. That
 * outcome's result code goes to the caller's callback. While the transaction runs,
 * DiagnosticsCallbackHandler rewrites the overlay instructions for each cancel reason it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database.DisplayClasses;
using ToolControlDevice.Hardware.Compartments;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Configuration
{
    public class CompartmentInventoryRemoverRotaryTambour : ICompartmentInventoryLoader
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Used twice: as the compartment for the door transaction, and, through
        /// CompartmentNumberToString, in the overlay title.
        /// </summary>
        private readonly int mTargetCompartmentAddress;

        private readonly ToolDisplay mTargetTool;
        private readonly ToolDisplayCache mToolDisplayCache;

        public CompartmentInventoryRemoverRotaryTambour(IDeviceInfo deviceInfo, ToolDisplayCache toolDisplayCache,
            RotaryTambourHardware rotaryTambourHardware, int targetCompartmentAddress, ToolDisplay toolBeingRemoved)
        {
            mDeviceInfo = deviceInfo;
            mToolDisplayCache = toolDisplayCache;
            mHardware = rotaryTambourHardware;
            mTargetCompartmentAddress = targetCompartmentAddress;
            mTargetTool = toolBeingRemoved;
        }

        public void Start(Action<ConditionInfo> callback, bool allowUserManualCancel)
        {
            // When allowUserManualCancel is false the list stays empty, so UserRequested is not
            // among the cancel options given to FxUserErrorReportingVM.
            List<FxDoorOperationCancelReasons> doorCancelOptions = new List<FxDoorOperationCancelReasons>();
            if (allowUserManualCancel)
            {
                doorCancelOptions.Add(FxDoorOperationCancelReasons.UserRequested);
            }
            // The same instance feeds the overlay's error-reporting delegate and is passed as
            // diagnosticsHandler below, so both use the same cancel options.
            FxUserErrorReportingVM userErrorReporting = new FxUserErrorReportingVM(mDeviceInfo, doorCancelOptions);

            // UI info display
            ToolConfirmAndStatusChangeVM displayOverlay = new ToolConfirmAndStatusChangeVM(mTargetTool,
                                                                                           mDeviceInfo,
                                                                                           mToolDisplayCache,
                                                                                           mDeviceInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                                                                                           null,
                                                                                           0,
                                                                                           $"{GUIStrings.IssuingPreviousInventory}" +
                                                                                                               $" {ToolControlSystem.Wcf.WcfCompartment.CompartmentNumberToString(mTargetCompartmentAddress)}",
                                                                                           $"{GUIStrings.RemoveTool}\n" +
                                                                                                                $"{GUIStrings.SetStatusIfNeeded}\n" +
                                                                                                                $"{GUIStrings.CloseDoor}",
                                                                                           false,
                                                                                           null,
                                                                                           userErrorReporting.ShowUserErrorReportingOptions,
                                                                                           null,
                                                                                           null);

            // Launch is not awaited, so the overlay is already showing while the door transaction
            // below runs. The overlay is also passed into that transaction so
            // DiagnosticsCallbackHandler can change its text.
            displayOverlay.Launch(); // don't wait on this one

            TambourOperationsResult checkResult = TambourOperations
                .DoorTransactionWaitForResult(mTargetCompartmentAddress,
                                              mDeviceInfo,
                                              mHardware,
                                              diagnosticsHandler: userErrorReporting,
                                              displayOverlay: displayOverlay,
                                              diagnosticsCallback: DiagnosticsCallbackHandler);

            // Only the result code reaches the caller, with no details. A null callback is allowed
            // and simply skipped.
            callback?.Invoke(new ConditionInfo(checkResult.Result, ConditionLocations.RotaryTambourInventoryRemoverStart, null));
        }

        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason, ToolConfirmAndStatusChangeVM displayOverlay)
        {
            // Both SecondaryInstructions and the overlay message are set so the lasting text and
            // the pop-up agree. Any reason other than the two handled here throws
            // NotImplementedException carrying the reason name.
            switch (reason)
            {
                case FxDoorOperationCancelReasons.UserRequested:
                    displayOverlay.SecondaryInstructions = GUIStrings.ReturnToolAndCloseDoor;
                    displayOverlay.ShowOverlayMessage(GUIStrings.ReturnToolAndCloseDoor);
                    break;
                case FxDoorOperationCancelReasons.DoorClosedButNotAuthenticated:
                    displayOverlay.SecondaryInstructions = GUIStrings.CloseDoor;
                    displayOverlay.ShowOverlayMessage(GUIStrings.CloseDoor);
                    break;
                default:
                    throw new NotImplementedException(reason.ToString());
            }
        }
    }
}
