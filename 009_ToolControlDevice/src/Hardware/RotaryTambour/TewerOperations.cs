using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlDevice.Hardware.RotaryTambour.Operations;
using ToolControlGUI.HardwareInterfaces.WebCam;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using System;
using System.Threading;

namespace ToolControlDevice.Hardware.RotaryTambour
{
    /// <summary>
    /// Pairs an operation's condition code with its image save callback, so the caller can save
    /// images after the transaction has finished.
    /// </summary>
    public class TambourOperationsResult
    {
        #region C'tors - public

        public TambourOperationsResult(ConditionCodes result, Action<DateTime, int, TambourImageModes> imageSaveCallback)
        {
            Result = result;
            ImageSaveCallback = imageSaveCallback;
        }

        #endregion

        #region Props - public

        public ConditionCodes Result { get; }
        public Action<DateTime, int, TambourImageModes> ImageSaveCallback { get; }

        #endregion
    }

    /// <summary>
    /// Blocking wrappers around asynchronous tambour operations. DoorTransactionWaitForResult
    /// starts BinFetchAccessAndImage for one bin and blocks on a ManualResetEvent until the
    /// operation's completion callback signals it. A user-reported error takes priority over the
    /// operation's own result. ReturnToDefaultState sends an LED-off command to each tower in turn,
    /// waiting for each reply before moving on.
    /// </summary>
    public static class TambourOperations
    {
        /// <summary>
        /// Wrapper for <seealso cref="BinFetchAccessAndImage"/> to do error handling for tambour transaction and waiting for a result
        /// </summary>
        public static TambourOperationsResult DoorTransactionWaitForResult(
            int binAddress,
            IDeviceInfo deviceInfo,
            RotaryTambourHardware hardware,
            FxUserErrorReportingVM diagnosticsHandler,
            ToolConfirmAndStatusChangeVM displayOverlay,
            Action<FxDoorOperationCancelReasons, ToolConfirmAndStatusChangeVM> diagnosticsCallback,
            TambourImageModes imageMode = TambourImageModes.Default,
            bool closeDisplayOverlay = true)
        {
            if (diagnosticsCallback != null)
            {
                // The overlay is bound into the callback here; it is cleared at the end only when
                // closeDisplayOverlay is true.
                diagnosticsHandler.ErrorCallback = x => diagnosticsCallback(x, displayOverlay);
            }

            // This can return null before towers exist, or throw for a bin whose device number
            // exceeds the tower count.
            var tower = hardware.HardwareLayer.GetTowerInterfaceForBinAddress(binAddress);
            using (var resetEvent = new ManualResetEvent(false))
            {
                var result = ConditionCodes.NOT_READY;

                var op = new BinFetchAccessAndImage(deviceInfo, tower, new BinFetcher.RotaryTambourBin(binAddress), finalResult =>
                {
                    // A user-reported error overrides the operation result and is converted to the
                    // matching condition code.
                    var uiError = diagnosticsHandler.GetUserReportedError(true);
                    if (uiError != FxDoorOperationCancelReasons.NoError)
                    {
                        result = FxUserErrorReportingVM.ConvertFxDoorOperationCancelReasonToConditionCode(uiError);
                    }
                    else
                    {
                        result = finalResult.Condition;
                        if (finalResult.Condition != ConditionCodes.Success)
                        {
                            // On failure, the event is set only when the error overlay calls back,
                            // so the wait also covers the time the overlay is shown.
                            var errorVm = new ErrorMessageOverlayVM(finalResult, deviceInfo, () => resetEvent.Set());
                            errorVm.Launch();
                            return;
                        }
                    }

                    // Any exception from Set, such as one from an event already disposed, is
                    // swallowed.
                    try
                    {
                        resetEvent.Set();
                    }
                    catch
                    {
                    }
                },
                imageMode);
                op.Start();

                // There is no timeout; the thread stays blocked until one of the completion paths
                // sets the event.
                resetEvent.WaitOne();

                // Closing clears the error callback and hard-cancels the overlay. Leaving it open
                // keeps both for a following transaction.
                if (closeDisplayOverlay)
                {
                    diagnosticsHandler.ErrorCallback = null;
                    displayOverlay.HardCancel(OverlayFinishTypes.UserCancel);
                }

                // op.SaveImagesCallback is handed back so images are saved only when the caller
                // chooses.
                return new TambourOperationsResult(result, op.SaveImagesCallback);
            }
        }

        /// <summary>
        /// Turns off all LEDs on every tower.
        /// </summary>
        public static ConditionCodes ReturnToDefaultState(IDeviceInfo deviceInfo, RotaryTambourHardware hardware)
        {
            // Without a hardware layer or towers, nothing is sent and OPERATION_NOT_SUPPORTED is
            // returned.
            if (hardware?.HardwareLayer?.RotaryTambourTowers == null)
            {
                return ConditionCodes.OPERATION_NOT_SUPPORTED;
            }

            Log.Write("Returning tambour towers to default state");

            var result = ConditionCodes.NOT_READY;
            foreach (var tower in hardware.HardwareLayer.RotaryTambourTowers)
            {
                using (var resetEvent = new ManualResetEvent(false))
                {
                    // RotaryControlInterface is the board that
                    // RotaryTambourCbInitializer.OnInitSuccess set for this tower.
                    tower.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand((cmdResult, details) =>
                    {
                        result = cmdResult;
                        try
                        {
                            resetEvent.Set();
                        }
                        catch
                        {
                        }
                    }));
                    // Towers are handled one at a time; the next command is sent only after this
                    // one's reply.
                    resetEvent.WaitOne();
                }
            }

            // Only the last tower's result is returned. Example: tower 0 fails and tower 1
            // succeeds, so the method returns Success.
            return result;
        }
    }
}
