using System;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Holds a system-mode change back until every drawer is closed, showing a warning overlay in
    /// the meantime. The callback receives the final result, AlreadyInState on cancel with
    /// continueWithError, or Timeout on other cancels.
    /// </summary>
    public class ToolBoxSecureHelper : AbstractToolBoxStateChanger
    {
        protected override ConditionLocations ErrorLocation => ConditionLocations.SetToolBoxState;

        private readonly Action<ConditionCodes> mCallback;

        private MessageOverlayVM mUserMessageOverlay;

        private readonly bool mLogTransaction;

        /// <summary>
        /// Changes the system mode to newMode once all drawers are closed. The failure dialog
        /// offers shutdown and continue-with-error only when allowed; with logTransaction the
        /// request and its result are written to the log.
        /// </summary>
        public ToolBoxSecureHelper(IDeviceInfoBase deviceInfo, SystemModes newMode, Action<ConditionCodes> callback, bool allowShutdown = false,
            bool allowContinueWithError = false, bool logTransaction = false)
            : base(newMode, deviceInfo, allowShutdown, allowContinueWithError, true)
        {
            mCallback = callback;
            mLogTransaction = logTransaction;
            if (mLogTransaction)
            {
                Log.Write($"Toolbox mode change to {newMode} requested");
            }
        }

        protected override void Setup()
        {
            // don't need to do anything here, we just want to wait for the drawers to close
        }

        /// <summary>
        /// Returns false when drawers are open; the process is then restarted from the
        /// drawer-closed handler instead.
        /// </summary>
        protected override bool CheckPrecondition()
        {
            lock (mLockingObject)
            {
                if (mFinished)
                {
                    return false;
                }
            }

            if (mHal.DrawerStateChangeProvider.DrawerStateStatus.IsOpen)
            {
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangeWaitingForClosed;
                mUserMessageOverlay = new MessageOverlayVM(GUIStrings.CloseDrawersWarning, mDeviceInfoBase, OnMessageOverlayResponse, showCancel: false, showProceedImmediately: false);
                mUserMessageOverlay.Launch();
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Unlike CancelInternal this is not under the lock, so a late cancel could still call back
        /// a second time.
        /// </summary>
        protected override void ResultReceived(ConditionCodes result)
        {
            mFinished = true;
            if (mLogTransaction)
            {
                Log.Write($"Toolbox mode change result: {result}");
            }
            mCallback?.Invoke(result);
        }

        protected override void CancelInternal(bool continueWithError)
        {
            lock (mLockingObject)
            {
                if (!mFinished)
                {
                    mFinished = true;
                    if (continueWithError)
                    {
                        mCallback?.Invoke(ConditionCodes.AlreadyInState);
                    }
                    else
                    {
                        mCallback?.Invoke(ConditionCodes.Timeout);
                    }
                }
            }
        }

        private void OnMessageOverlayResponse()
        {
            mUserMessageOverlay = null;
        }

        private void OnDrawerStateChangeWaitingForClosed(GuiShared.Device.Hardware.DrawerStateChangeData newStatus)
        {
            // The event is taken to report the state of all drawers, so closed means every drawer
            // is shut.
            if (!newStatus.IsOpen)
            {
                // force close the message overlay, if there is one
                mUserMessageOverlay?.FinishCommand.Execute(null);

                // wait until all of the drawers have closed to start the next step of the process
                mHal.DrawerStateChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangeWaitingForClosed;

                // Gives the drawers time to settle before the mode change. This blocks the thread
                // raising the drawer event.
                Thread.Sleep(1500);
                StartProcess();
            }
        }
    }
}
