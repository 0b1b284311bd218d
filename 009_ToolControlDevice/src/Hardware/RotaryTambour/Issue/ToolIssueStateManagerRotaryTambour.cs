/*
 * Runs the hardware part of a tool issue at a rotary tambour, on top of the locker-hub issue state
 * manager. If the first door address to open is a flex-hub compartment, the base class handles it.
 * Otherwise it shows a confirm and status overlay for the first tool being processed and blocks on
 * a tambour door transaction. It can then wait for a tag scan, and on a cancel it asks whether the
 * tool was returned, which may start a second door transaction. The image-save callbacks from
 * those transactions are kept in fields until commit processing runs them, so the access step must
 * come before the commit step for the same issue.
 */
using Common.EventAggregator.Events;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.ToolCrib;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using System.Transactions;

namespace ToolControlDevice.Hardware.RotaryTambour.Issue
{
#pragma warning disable CS0067 // Suppress unused warning has there is a lot of similarity between the tool state manager in different platform.
    /// <summary>
    /// Access and commit steps share the target tool and the image-save callbacks through instance
    /// fields, so one instance handles one issue at a time.
    /// </summary>
    class ToolIssueStateManagerRotaryTambour : ToolIssueStateManagerLockerHub
    {
        /// <summary>
        /// Tambour hardware passed to every door transaction.
        /// </summary>
        private readonly RotaryTambourHardware mHardware;
        /// <summary>
        /// Set by the access step and read at commit for the tool Id that is passed to the image
        /// callbacks.
        /// </summary>
        private ToolControlGUI.Tools.DisplayClasses.ToolDisplay mTargetTool = null;
        #region Tambour door state

        /// <summary>
        /// Image-save callback from the first door transaction, run at commit.
        /// </summary>
        private Action<DateTime, int, TambourImageModes> mPostCommitAction = null;
        /// <summary>
        /// Image-save callback from the second door transaction. It is only set when the user says
        /// the tool was not returned after a cancel.
        /// </summary>
        private Action<DateTime, int, TambourImageModes> mPostCommitAction2 = null;
        #endregion

        public ToolIssueStateManagerRotaryTambour(IDeviceInfo info, RotaryTambourHardware hardware, ToolDisplayCache toolDisplayCache, List<ToolControlGUI.Tools.DisplayClasses.ToolDisplay> preSelectedTools = null)
            : base(info, toolDisplayCache, preSelectedTools)
        {
            mHardware = hardware;
        }
        /// <summary>
        /// Keeps the base class value unchanged.
        /// </summary>
        protected override bool CheckForUnexpectedOpenDoorsAtStart => base.CheckForUnexpectedOpenDoorsAtStart;

        /// <summary>
        /// Blocks the calling thread until the door work, any tag-scan wait and any cancel dialog
        /// are done, then reports one condition code through callback. Only the first address and
        /// the first processing tool are used.
        /// </summary>
        protected override void HardwareSpecificAccessProcess(string waitMessage, List<FxDoorOperationCancelReasons> selectableErrors, Action<ConditionInfo> callback)
        {
            int targetAddress = mDoorAddressesToOpen[0];

            if (WcfCompartment.IsCompartmentNumberFlexHub(targetAddress) == true)
            {
                // Non-tambour door (i.e.: Locker).
                base.HardwareSpecificAccessProcess(waitMessage, selectableErrors, callback);
                return;
            }

            // Stored in a field because commit processing later needs this tool's Id.
            mTargetTool = mCurrentlyProcessingTools[0];

            // Its ShowUserErrorReportingOptions is given to the overlay, so problems the user
            // reports there are collected by this handler.
            var diagnosticsHandler = new FxUserErrorReportingVM(mInfo, selectableErrors);
            if (mWaitingForTagScan)
            {
                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.TagScanRequired));
            }

            // While a tag scan is pending, the instructions read remove tool, scan tag, set status
            // if needed, close door. Without a pending scan, the scan line is left out.
            var statusConfirmVM = new ToolConfirmAndStatusChangeVM(
                mTargetTool,
                mInfo,
                mToolDisplayCache,
                mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                null,
                0,
                GUIStrings.IssuePending + " " + WcfCompartment.CompartmentNumberToString(targetAddress),
                GUIStrings.RemoveTool + "\n" + (mWaitingForTagScan ? GUIStrings.ScanTag + "\n" : string.Empty) + GUIStrings.SetStatusIfNeeded + "\n" + GUIStrings.CloseDoor,
                false,
                null,
                diagnosticsHandler.ShowUserErrorReportingOptions
            );
            statusConfirmVM.Launch();

            // Waits for the door transaction to finish. The last argument is false here and true
            // for the return transaction in the cancel path.
            var opsResult = TambourOperations.DoorTransactionWaitForResult(
                targetAddress, mInfo, mHardware, diagnosticsHandler, statusConfirmVM, DiagnosticsCallbackHandler,
                mInfo.DeviceConfig.TambourImage,
                false
            );
            mPostCommitAction = opsResult.ImageSaveCallback;
            // Cleared so a callback left from an earlier issue cannot make commit use the
            // before/after image pair.
            mPostCommitAction2 = null;

            var result = opsResult.Result;

            var isCancel = false;

            // The door transaction reports a user cancel as ToolRequested. It is turned into Success
            // so the caller continues normally, and the cancel is tracked separately in isCancel.
            if (result == ConditionCodes.ToolRequested)
            {
                // This is a cancel operation.
                isCancel = true;
                result = ConditionCodes.Success;
            }

            if (mWaitingForTagScan)
            {
                // Known limitation: We don't capture the tool detected state yet for tambour.

                mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, GUIStrings.TagScanRequired));
                statusConfirmVM.SecondaryInstructions = GUIStrings.ScanTag + "\n\n";
                statusConfirmVM.ShowOverlayMessage(GUIStrings.ScanTag);

                // Polls every 500 ms. This thread never clears the flag itself, so it waits until
                // the flag is cleared elsewhere.
                while (mWaitingForTagScan)
                {
                    Thread.Sleep(500);
                }

                // A problem the user reported during the scan wait overrides the door result.
                // Returning the tool to the employee turns into a cancel, and an unscannable tag
                // is cleared so the issue still proceeds as Success.
                var userReportedError = diagnosticsHandler.GetUserReportedError(true);
                if (userReportedError != FxDoorOperationCancelReasons.NoError)
                {
                    switch (userReportedError)
                    {
                        case FxDoorOperationCancelReasons.ToolReturnedToEmployee:
                            isCancel = true;
                            userReportedError = FxDoorOperationCancelReasons.NoError;
                            break;
                        case FxDoorOperationCancelReasons.UnableToScanTag:
                            userReportedError = FxDoorOperationCancelReasons.NoError;
                            break;
                        default:
                            break;
                    }
                    // Reached only when something was reported. Reasons other than the two handled
                    // above pass through unchanged and become the returned result code.
                    result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(userReportedError);
                }
            }

            // The first overlay is closed and its error callback detached before the cancel dialog
            // appears.
            statusConfirmVM.HardCancel();
            diagnosticsHandler.ErrorCallback = null;

            if (isCancel)
            {
                // The dialog answers on its own callback. The event holds this thread until that
                // callback ends, including any second door transaction, so mPostCommitAction2 is
                // set before the result is reported.
                using (var resetEvent = new ManualResetEvent(false))
                {
                    new DialogOverlayVM(GUIStrings.DidYouReturnToolToCompartment, mInfo, (response) =>
                    {
                        // A false answer means the tool was not returned, so the door is run again
                        // for the return. A true answer just releases the wait.
                        if (response == false)
                        {
                            // Open the door based on the returned/not returned selection by steps

                            diagnosticsHandler = new FxUserErrorReportingVM(mInfo, GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(targetAddress));

                            statusConfirmVM = new ToolConfirmAndStatusChangeVM(
                                mTargetTool,
                                mInfo,
                                mToolDisplayCache,
                                mInfo.CurrentEmployeePermissionsAtDevice.ToArray(),
                                null,
                                0,
                                GUIStrings.ToolIssue + " " + GUIStrings.Cancelled + ": " + WcfCompartment.CompartmentNumberToString(targetAddress),
                                GUIStrings.ReturnToolAndCloseDoor + "\n\n",
                                false,
                                null,
                                diagnosticsHandler.ShowUserErrorReportingOptions
                            );
                            statusConfirmVM.Launch();

                            opsResult = TambourOperations.DoorTransactionWaitForResult(
                                targetAddress, mInfo, mHardware, diagnosticsHandler, statusConfirmVM, DiagnosticsCallbackHandler,
                                mInfo.DeviceConfig.TambourImage, 
                                true
                            );
                            mPostCommitAction2 = opsResult.ImageSaveCallback;
                        }
                        // Any exception from Set is ignored so the dialog callback always ends
                        // normally.
                        try
                        {
                            resetEvent.Set();
                        }
                        catch { }
                    }, messageFontSize: 28).Launch();

                    resetEvent.WaitOne();
                }
            }

            // In the cancel path the result stays Success unless a report made during the scan
            // wait changed it.
            callback?.Invoke(new ConditionInfo(result, ConditionLocations.XmlComms));
        }

        /// <summary>
        /// Called by the door transaction when the user reports a problem. Door-won't-close and
        /// unscannable-tag both report an unscannable tag with false. Tool-returned-to-employee
        /// reports it with true and asks the user to return the tool and close the door. Any other
        /// reason throws.
        /// </summary>
        private void DiagnosticsCallbackHandler(FxDoorOperationCancelReasons reason, ToolConfirmAndStatusChangeVM displayOverlay)
        {
            switch (reason)
            {
                case FxDoorOperationCancelReasons.DoorWontClose:
                case FxDoorOperationCancelReasons.UnableToScanTag:
                    ReportUnscannableTag(false);
                    break;
                case FxDoorOperationCancelReasons.ToolReturnedToEmployee:
                    ReportUnscannableTag(true);
                    displayOverlay.SecondaryInstructions = GUIStrings.ReturnToolAndCloseDoor + "\n\n";
                    displayOverlay.ShowOverlayMessage(GUIStrings.ReturnToolAndCloseDoor);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason.ToString());
            }
        }

        /// <summary>
        /// Flex-hub compartments use the base list of reportable errors, and tambour compartments
        /// get none.
        /// </summary>
        protected override List<FxDoorOperationCancelReasons> GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(int compartmentAddress)
        {
            if (WcfCompartment.IsCompartmentNumberFlexHub(compartmentAddress) == true)
            {
                // Non-tambour door (i.e.: Locker).
                return base.GetRemoveToolsFromBinWithStatusScreenSupportedUserErrors(compartmentAddress);
            }
            else
            {
                return new List<FxDoorOperationCancelReasons>();
            }
        }

        /// <summary>
        /// Runs the saved image callbacks with a timestamp and image mode. A cancel with a second
        /// transaction gives the first callback BeforeSingle and the second AfterSingle, both at
        /// the cancel time. A cancel without one gives Default. A completed issue uses the log
        /// time, or the current UTC time when results is null.
        /// </summary>
        protected override void CommitProcessResultsSpecificProcessing(CommitProcessResults results)
        {
            if (mIssueWasCancelled == true)
            {
                if (mPostCommitAction2 != null)
                {
                    // Uses the tool stored by the access step, so the access step must have run
                    // for this issue.
                    mPostCommitAction?.Invoke(mIssueCancelTimeStamp, mTargetTool.Id, TambourImageModes.BeforeSingle);
                    mPostCommitAction2?.Invoke(mIssueCancelTimeStamp, mTargetTool.Id, TambourImageModes.AfterSingle);
                }
                else
                {
                    mPostCommitAction?.Invoke(mIssueCancelTimeStamp, mTargetTool.Id, TambourImageModes.Default);
                }
            }
            else
            {
                mPostCommitAction?.Invoke(results?.UpdaterLogInfo.LogTime ?? DateTime.UtcNow, mTargetTool.Id, TambourImageModes.Default);
            }

            // Both callbacks are cleared before the base processing runs, so a later commit cannot
            // save the same images again.
            mPostCommitAction = null;
            mPostCommitAction2 = null;
            base.CommitProcessResultsSpecificProcessing(results);
        }
    }
#pragma warning restore CS0067 // Suppress unused warning has there is a lot of similarity between the tool state manager in different platform.
}
