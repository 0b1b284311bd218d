/*
 * Provides a diagnostics screen for a locker door lock. Creating the view model switches the
 * device into Diagnostics operating mode, and OnFinished switches it back to Normal. Activate
 * subscribes to door status updates and requests the current status. Each update refreshes the
 * bound IsUnlocking, IsLocked and IsDoorClosed properties and the test info. The unlock command
 * sets ProcessActive until the response arrives, which disables the command meanwhile. Leaving the
 * screen while the door is open or unlocked requires the user to confirm.
 */
using System;
using Common;
using System.Windows.Input;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;
using GuiShared;
using GuiShared.ViewModels;
using static GuiShared.Events;
using GuiShared.Device.Hardware;
using Common.EventAggregator;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockDiagnosticsVM : AbstractDiagnosticsVM
    {
        private readonly ILockerHAL mHal;
        private readonly Action<object> mCallback;
        private readonly IDeviceInfo mDeviceInfo;

        private bool mUnlockCommandResult;
        private bool mIsUnlocking;
        private bool mIsLocked;
        private bool mIsDoorClosed;

        public LockDiagnosticsVM(IDeviceInfo info,  ILockerHAL hal, Action<object> callback): 
            base(ToolControlSystem.LocalizedText.GUIStrings.Diagnostics + ": " + ToolControlSystem.LocalizedText.GUIStrings.Lock, info)
        {
            mDeviceInfo = info;
            mHal = hal;
            mCallback = callback;
            // The mode changes as soon as the view model is constructed, before Activate. It is
            // restored in OnFinished.
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);

            // CanExecute returns false while ProcessActive is set, so a second unlock cannot be
            // sent before the first one is answered.
            SendUnlockCommand = new AdvancedCommand(base.Info.ErrorHandlerFactory, ConditionLocations.LockControlScreen, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return !ProcessActive; },

                ExecuteDelegate = (x) => { SendUnlockCommandExecute(); }
            };
        }

        /// <summary>
        /// Holds true only when the last unlock response was Success.
        /// </summary>
        public bool UnlockCommandResult
        {
            get { return mUnlockCommandResult; }

            set { mUnlockCommandResult = value; OnPropertyChanged("UnlockCommandResult"); }
        }

        public bool IsUnlocking
        {
            get { return mIsUnlocking; }

            set { mIsUnlocking = value; OnPropertyChanged("IsUnlocking"); }
        }

        public bool IsLocked
        {
            get { return mIsLocked; }

            set { mIsLocked = value; OnPropertyChanged("IsLocked"); }
        }

        public bool IsDoorClosed
        {
            get { return mIsDoorClosed; }

            set { mIsDoorClosed = value; OnPropertyChanged("IsDoorClosed"); }
        }

        public ICommand SendUnlockCommand { get; }

        public override void Activate()
        {
            if (mHal?.DoorStatusInterface != null)
            {
                mHal.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdated;
                // The request's own result is only logged. Actual status values arrive through
                // DoorStatusUpdated.
                mHal.DoorStatusInterface.DoorStatusRequest(OnDoorStatusRequestResult);
            }
            base.Activate();
        }

        private void OnDoorStatusRequestResult(CommandResults result)
        {
            Log.Write(result);
        }

        protected override void CancelCommandExecute()
        {
            // Both flags start false, so before any status update has arrived, cancelling always
            // asks for confirmation.
            if (!IsDoorClosed || !IsLocked)
            {
                Log.Write("Door not secured, asking for confirmation to leave anyway");
                new DialogOverlayVM(
                    ToolControlSystem.LocalizedText.GUIStrings.CabinetDoorNotSecured + " " + ToolControlSystem.LocalizedText.GUIStrings.ContinueAnywayPrompt,
                    mDeviceInfo, OnUserCancelAnywayDialogResult).Launch();
            }
            else
            {
                base.CancelCommandExecute();
            }
        }

        private void OnUserCancelAnywayDialogResult(bool result)
        {
            Log.Write($"User input: {result}");
            // Declining the dialog leaves the screen open.
            if (result)
            {
                base.CancelCommandExecute();
            }
        }

        protected override void OnFinished()
        {
            if (mHal?.DoorStatusInterface != null)
            {
                // Pairs with the subscription in Activate, so the hardware event stops updating
                // this view model after it closes.
                mHal.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdated;
            }
            mDeviceInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(null);
        }

        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            // A null status is ignored and the previous values are kept.
            if (status != null)
            {
                IsUnlocking = status.UnlockingInProcess;
                IsLocked = status.IsLocked;
                IsDoorClosed = status.IsClosed;
                UpdateTestInfo();
            }
        }


        private void SendUnlockCommandExecute()
        {
            ProcessActive = true;
            if(mHal?.DoorStatusInterface != null)
            {
                mHal.DoorStatusInterface.UnlockDoor(OnDoorUnlockCommandResponse);
            }
            else
            {
                // Without a door interface the command is treated as an Error response. This
                // clears ProcessActive and leaves UnlockCommandResult false.
                OnDoorUnlockCommandResponse(CommandResults.Error);
            }
        }

        private void OnDoorUnlockCommandResponse(CommandResults result)
        {
            UnlockCommandResult = (result == CommandResults.Success);
            ProcessActive = false;
            UpdateTestInfo();
        }
    }
}
