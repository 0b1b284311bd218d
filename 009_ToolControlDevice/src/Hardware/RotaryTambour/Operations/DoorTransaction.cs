/*
 * Opens the tower door and waits for it to be closed again, reporting the outcome through one
 * callback. Start subscribes to the door controller's events and asks it to open the door. An open
 * event closes any failure dialog, can show a please-wait overlay and can switch the LEDs on. A
 * close event switches the LEDs off or skips that, and then finishes with Success. If the door is
 * not opened in time, a retry dialog is shown that calls back into Retry or Cancel through
 * IDeviceStateChangeRetry. Completed removes the overlay and dialog and unsubscribes before
 * invoking the callback.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockDiagnostics;
using GuiShared.ViewModels;
using System;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class DoorTransaction : IDeviceStateChangeRetry
    {
        private readonly IDeviceInfoBase mDeviceInfo;
        private readonly IRotaryTambourTower mTowerInterface;
        private AbstractOverlayBaseVM mBackgroundOverlay;
        private readonly string mDisplayMessage;
        private readonly Action<ConditionInfo> mCallback;
        /// <summary>
        /// Kept so Retry can reopen the door and Completed can unsubscribe from the same
        /// controller.
        /// </summary>
        private OpenAndCloseDoorMonitor mDoorController;
        private readonly bool mSendLedCommands;
        /// <summary>
        /// Non-null only while the door-not-opened dialog is on screen; it decides whether a
        /// timeout launches a new dialog or reuses the open one.
        /// </summary>
        private LockFailDialogVM mFailureDialogVM;

        internal DoorTransaction(IDeviceInfoBase deviceInfo, IRotaryTambourTower towerInterface, Action<ConditionInfo> callback, string displayMessage = null, bool sendLedCommands = true)
        {
            mDeviceInfo = deviceInfo;
            mTowerInterface = towerInterface;
            mCallback = callback;
            mDisplayMessage = displayMessage;
            mSendLedCommands = sendLedCommands;
        }

        public void Start()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Operation_RotaryTambour_DoorTransaction, mDeviceInfo,
            () =>
            {
                mDoorController = mTowerInterface.DoorController;
                // Handlers are attached before OpenDoor so a state change raised by that call is
                // not missed.
                mDoorController.DoorStateChangedEvent += OnDoorMonitorStateChanged;
                mDoorController.HardwareErrorEvent += OnDoorMonitorHardwareError;
                mDoorController.OpenDoor();
            }, 
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.Operation_RotaryTambour_DoorTransaction));
            });
        }

        /// <summary>
        /// Called from the failure dialog; it asks for the door to open again while the handlers
        /// stay attached.
        /// </summary>
        public void Retry()
        {
            mDoorController.OpenDoor();
        }

        /// <summary>
        /// The continueWithError argument is not used; cancelling always reports that the door was
        /// not opened in time.
        /// </summary>
        public void Cancel(bool continueWithError)
        {
            Completed(new ConditionInfo(ConditionCodes.MD_DoorNotOpenedInTime, ConditionLocations.CallBack_RotaryTambour_DoorTransaction));
        }

        private void OnDoorMonitorStateChanged(bool isOpen)
        {
            if (isOpen)
            {
                mFailureDialogVM?.Close();
                mFailureDialogVM = null;

                // The overlay appears only once the door is open, and only when a message was
                // given.
                if (!string.IsNullOrEmpty(mDisplayMessage))
                {
                    mBackgroundOverlay = PleaseWaitVM.PleaseWaitBackgroundCover(mDisplayMessage, mDeviceInfo);
                }

                if (mSendLedCommands)
                {
                    // The LED result only shows an error and does not end the transaction.
                    mTowerInterface?.RotaryControlInterface.SendCommandToDevice(new LedsOnCommand(OnLedOnResult));
                }
            }
            else
            {
                // Closing the door is what ends the transaction, with or without an LED command.
                if (mSendLedCommands)
                {
                    mTowerInterface?.RotaryControlInterface.SendCommandToDevice(new LedsOffCommand(OnLedOffResult));
                }
                else
                {
                    // Calls the LED-off handler directly so both paths complete the same way.
                    OnLedOffResult(ConditionCodes.Success, string.Empty);
                }
            }
        }

        private void OnDoorMonitorHardwareError(ConditionInfo info)
        {
            if (info.Condition == ConditionCodes.MD_DoorNotOpenedInTime)
            {
                // The first timeout launches the dialog with this object as its retry target;
                // later timeouts while it is open call its RetryCallback instead of stacking
                // dialogs.
                if (mFailureDialogVM == null)
                {
                    mFailureDialogVM = new LockFailDialogVM(mDeviceInfo, GUIStrings.DoorNotOpened, GUIStrings.Retry, this, null, false, false, true, false, true);
                    mFailureDialogVM.Launch();
                }
                else
                {
                    mFailureDialogVM.RetryCallback();
                }
            }
            else
            {
                // Any other hardware error ends the transaction and passes the controller's
                // condition through unchanged.
                Completed(info);
            }
        }

        private void Completed(ConditionInfo result)
        {
            if (mBackgroundOverlay != null)
            {
                mBackgroundOverlay.HardCancel(OverlayFinishTypes.HardCancel);
                mBackgroundOverlay = null;
            }

            // Null if Start failed before the controller was fetched; unsubscribing stops late
            // door events from completing the transaction a second time.
            if (mDoorController != null)
            {
                mDoorController.DoorStateChangedEvent -= OnDoorMonitorStateChanged;
                mDoorController.HardwareErrorEvent -= OnDoorMonitorHardwareError;
            }

            if (mFailureDialogVM != null)
            {
                mFailureDialogVM.Close();
                mFailureDialogVM = null;
            }

            mCallback?.Invoke(result);
        }

        private void OnLedOnResult(ConditionCodes result, string info)
        {
            // On failure an error overlay is shown, but the transaction keeps waiting for the door
            // to close.
            if (result != ConditionCodes.Success)
            {
                var condition = new ConditionInfo(result, ConditionLocations.CallBack_RotaryTambour_DoorTransaction_LedsOnCommand, info);
                new ErrorMessageOverlayVM(condition, mDeviceInfo).Launch();
            }
        }

        private void OnLedOffResult(ConditionCodes codes, string arg2)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CallBack_DoorTransaction_LedsOffCommand, mDeviceInfo,
            () =>
            {
                // Completes with Success whatever code the LED-off command returned.
                Completed(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CallBack_DoorTransaction_LedsOffCommand));
            }, 
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.CallBack_DoorTransaction_LedsOffCommand));
            });
        }
    }
}
