/*
 * Adapts locker-hub tool return to the rotary tambour. Flex-hub compartments defer to the base
 * class for both the door step and its supported user errors. Other compartments run a tambour
 * door transaction with the device's configured tambour image setting and keep the image-save
 * callback it returns. That callback waits until the commit step, where it is invoked once with
 * the commit log time and the returned tool's id. It is then cleared before the base commit runs,
 * so the door step must come before the commit for an image to be saved.
 */
using System;
using System.Collections.Generic;

using Common;
using Database.DisplayClasses;
using GuiShared;
using static ToolControlDevice.Hardware.LockerHub.Events;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;

namespace ToolControlDevice.Hardware.RotaryTambour.Return
{
    class ToolReturnStateManagerRotaryTambour : ToolReturnStateManagerLockerHub
    {
        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Arguments are the time, the return selection id and the image mode. It is set only by
        /// the tambour door step, so it stays null for flex-hub compartments and the commit then
        /// saves nothing.
        /// </summary>
        private Action<DateTime, int,TambourImageModes> mPostCommitAction;

        public ToolReturnStateManagerRotaryTambour(IDeviceInfo info, RotaryTambourHardware hardware, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, List<ToolDisplay> preSelectedReturnList = null, bool preSelectedSingleToolReturnAlreadyScanned = false)
            : base(info, toolDisplayCache, targetEmployee, preSelectedReturnList, preSelectedSingleToolReturnAlreadyScanned)
        {
            mHardware = hardware;
        }

        protected override bool CheckForUnexpectedOpenDoorsAtStart => base.CheckForUnexpectedOpenDoorsAtStart;

        protected override ConditionInfo ReturnToolToBinWithStatusScreenHwSpecific(int compartmentAddress, ToolConfirmAndStatusChangeVM statusConfirmVM)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress))
            {
                return base.ReturnToolToBinWithStatusScreenHwSpecific(compartmentAddress, statusConfirmVM);
            }

            var tambourResult = TambourOperations.DoorTransactionWaitForResult(compartmentAddress,mInfo, mHardware, mDiagnosticsHandler, statusConfirmVM, DiagnosticsCallbackHandler, mInfo.DeviceConfig.TambourImage);
            // Stored rather than called here, so the image is saved only once the return is
            // committed, using the commit's timestamp.
            mPostCommitAction = tambourResult.ImageSaveCallback;
            // Detaches the error callback from the shared diagnostics handler once the transaction
            // has finished, so it is not left attached for later steps.
            mDiagnosticsHandler.ErrorCallback = null;
            return new ConditionInfo( tambourResult.Result, ConditionLocations.RotaryTambourReturn);
        }
        
        protected override List<FxDoorOperationCancelReasons> GetReturnToolToBinWithStatusScreenSupportedUserErrors(int compartmentNumber)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentNumber))
            {
                return base.GetReturnToolToBinWithStatusScreenSupportedUserErrors(compartmentNumber);
            }

            // Non-flex-hub compartments accept only the manual-tool-removed reason as a user
            // error.
            return new List<FxDoorOperationCancelReasons> { FxDoorOperationCancelReasons.CancelByCustomerManualToolRemoved };
        }
        
        /// <summary>
        /// Unlike restock, only manual-tool-removed is handled here; it prompts the user to remove
        /// the tool and then close the door. Any other reason, including NoError, throws
        /// NotImplementedException.
        /// </summary>
        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason, ToolConfirmAndStatusChangeVM displayOverlay)
        {
            if (reason == FxDoorOperationCancelReasons.CancelByCustomerManualToolRemoved)
            {
                displayOverlay.SecondaryInstructions = $"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.";
                displayOverlay.ShowOverlayMessage($"{GUIStrings.RemoveTool}. 🠊 {GUIStrings.CloseDoor}.");
                return;
            }
            throw new NotImplementedException(reason.ToString());
        }


        protected override void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
            // Falls back to the current UTC time when results, its UpdaterLogInfo or its LogTime
            // is null. The mode passed is always Default.
            mPostCommitAction?.Invoke(results?.UpdaterLogInfo?.LogTime ?? DateTime.UtcNow, mCurrentReturnSelection.Id, TambourImageModes.Default);

            // Cleared so that a later commit without a fresh tambour transaction does not save the
            // same image again.
            mPostCommitAction = null;

            base.CommitProcessResultsSpecificProcessing(results);
        }
    }
}
