/*
 * Recovers from a toolbox found unlocked by running a state change into Production mode. The first
 * precondition check always feeds an Error result to the base and returns false. Later checks
 * pass, and the lock-failure dialog this class supplies offers a retry of the lock. Cancellation
 * is guarded by a lock and the mFinished flag, so a cancel invokes the callback only while the
 * change has not finished.
 */
using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Hardware.LockDiagnostics;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxUnlockedRecoveryHelper : AbstractToolBoxStateChanger
    {
        #region Public

        public ToolboxUnlockedRecoveryHelper(IDeviceInfo deviceInfo, ToolboxHardware toolboxHardware, Action<ConditionCodes> callback)
            : base(SystemModes.Production, deviceInfo, true,false,false,toolboxHardware)
        {
            mCallback = callback;
        }
        #endregion

        #region Protected

        protected override ConditionLocations ErrorLocation => ConditionLocations.ToolboxUnlockedRecoveryHelper;

        protected override void CancelInternal(bool continueWithError)
        {
            // The lock and mFinished make repeated or concurrent cancels call back at most once.
            // Any cancel after finishing does nothing.
            lock (mLockingObject)
            {
                if (!mFinished)
                {
                    mFinished = true;
                    if (continueWithError)
                    {
                        mCallback?.Invoke(ConditionCodes.CancelledWithError);
                        return;
                    }
                    mCallback?.Invoke(ConditionCodes.Aborted);
                }
            }

        }

        protected override bool CheckPrecondition()
        {
            // First call: the flag is cleared, Error is reported and false is returned. Every
            // later call returns true.
            if (mFirstTime)
            {
                mFirstTime = false;
                OnSendNewModeResult(CommandResults.Error);
                return false;
            }
            return true;
        }
        protected override void ResultReceived(ConditionCodes result)
        {
            // Sets mFinished without taking mLockingObject.
            mFinished = true;
            mCallback?.Invoke(result);
        }

        /// <summary>
        /// No events need subscribing for this change.
        /// </summary>
        protected override void Setup()
        {

        }

        protected override LockFailDialogVM CreateLockFailureDialog()
        {
            // The condition is built only so its ShortDisplay can head the dialog text.
            var c = new ConditionInfo(ConditionCodes.AlreadyUnlocked, ConditionLocations.RecoverAccidentalUnlock, null);

            return new LockFailDialogVM(mDeviceInfoBase, 
                GUIStrings.Error + ": " + c.ShortDisplay + "\n" + GUIStrings.UnlockedUnexpectedly + "\n" + GUIStrings.CloseDrawersWarning + "\n" +GUIStrings.CheckKeyWarning,
                GUIStrings.Retry + ": " + GUIStrings.Lock, this, GetDiagnosticsLaunchCallback(), invokeCancelWhenDiagnosticsLaunched: InvokeCancelOnDiagnosticsLaunch);
        }

        #endregion
        #region Members

        private readonly Action<ConditionCodes> mCallback;
        /// <summary>
        /// Cleared by the first CheckPrecondition call.
        /// </summary>
        private bool mFirstTime = true;
        #endregion
    }
}
