/*
 * Runs a device mode change and reacts to its result. StartProcess checks the subclass
 * precondition, then sends the command with OnSendNewModeResult as the callback. Success closes
 * any open failure dialog and reports Success to the subclass under the lock. A fatal error
 * requests hard error recovery. Any other failure opens a lock-failure dialog the first time, or
 * tells the open dialog to retry. The dialog receives this object, so its Retry re-enters
 * StartProcess and its Cancel closes the dialog before CancelInternal runs; nothing starts from
 * the constructor.
 */
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockDiagnostics;
using System;
using ToolControlSystem.Enums;
using Common;

namespace GuiShared.Device.Hardware
{
    public abstract class AbstractDeviceStateChanger : IDeviceStateChangeRetry
    {
        protected readonly IDeviceInfoBase           mDeviceInfoBase;
        protected readonly object                    mLockingObject = new object();

        protected bool mFinished;
        /// <summary>
        /// Non-null while a failure dialog is shown, so repeated failures reuse one dialog instead
        /// of stacking new ones.
        /// </summary>
        private LockFailDialogVM mFailureDialogVM;

        protected readonly bool mAllowShutdown;
        protected readonly bool mAllowContinueWithError;
        protected readonly bool mAllowCancel;

        /// <summary>
        /// The subclass sends the command and must invoke the callback with the outcome;
        /// StartProcess always passes OnSendNewModeResult.
        /// </summary>
        protected abstract void SendStateChangeCommand(Action<CommandResults> callback);
        protected abstract Action GetDiagnosticsLaunchCallback();
        protected abstract string SendNewModeResultLogString(CommandResults result);
        protected abstract string GetRetryMessage();
        protected abstract string GetErrorMessage();
        protected abstract ConditionLocations ErrorLocation { get; }

        protected abstract bool CheckPrecondition();
        protected abstract void ResultReceived(ConditionCodes result);
        protected abstract void CancelInternal(bool continueWithError);
        protected abstract void Setup();

        protected AbstractDeviceStateChanger(IDeviceInfoBase deviceInfoBase, bool allowShutdown, bool allowContinueWithError, bool allowCancel)
        {
            mDeviceInfoBase = deviceInfoBase;
            mAllowContinueWithError = allowContinueWithError;
            mAllowShutdown = allowShutdown;
            mAllowCancel = allowCancel;
        }

        public void Retry()
        {
            StartProcess();
        }

        public void Cancel(bool continueWithError = false)
        {
            // The dialog is closed and cleared before the subclass cancels, so a later failure
            // launches a fresh dialog.
            if (mFailureDialogVM != null)
            {
                mFailureDialogVM.Close();
                mFailureDialogVM = null;
            }

            CancelInternal(continueWithError);
        }

        protected virtual void EventLogForFailedModeChange() { }

        protected void StartProcess()
        {
            // When the precondition fails, nothing is sent and no result callback follows.
            if (CheckPrecondition())
            {
                SendStateChangeCommand(OnSendNewModeResult);
            }
        }

        protected void OnSendNewModeResult(CommandResults result)
        {
            Log.Write(SendNewModeResultLogString(result));
            if (result == CommandResults.Success)
            {
                // Only the success path takes the lock, so closing the dialog and reporting
                // Success happen as one step.
                lock (mLockingObject)
                {
                    if (mFailureDialogVM != null)
                    {
                        mFailureDialogVM.Close();
                        mFailureDialogVM = null;
                    }

                    ResultReceived(ConditionCodes.Success);
                }
            }
            else
            {
                // Exceptions from the failure event log are logged and swallowed, so the recovery
                // or dialog steps below still run.
                try
                {
                    EventLogForFailedModeChange();
                }
                catch(Exception ex)
                {
                    Log.Write(ex);
                }

                if (result == CommandResults.FatalError)
                {
                    // A fatal error goes straight to hard error recovery and shows no dialog.
                    AbstractDeviceStateManagerBase.RequestHardErrorRecovery(ErrorLocation, mDeviceInfoBase);
                }
                else
                {
                    // On the first non-fatal failure a dialog is created and launched; on later
                    // failures while it is still open, RetryCallback is called on it instead.
                    if (mFailureDialogVM == null)
                    {
                        mFailureDialogVM = CreateLockFailureDialog();
                        mFailureDialogVM.Launch();
                    }
                    else
                    {
                        mFailureDialogVM.RetryCallback();
                    }
                }
            }
        }

        protected virtual LockFailDialogVM CreateLockFailureDialog()
        {
            return new LockFailDialogVM(
                              mDeviceInfoBase,
                              GetErrorMessage(),
                              GetRetryMessage(),
                              this,
                              GetDiagnosticsLaunchCallback(),
                              mAllowContinueWithError,
                              mAllowShutdown,
                              mAllowCancel,
                              InvokeCancelOnDiagnosticsLaunch,
                              true);
        }

        /// <summary>
        /// Passed to the dialog as its option to cancel when diagnostics are launched; off unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual bool InvokeCancelOnDiagnosticsLaunch => false;
    }
}
