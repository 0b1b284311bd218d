/*
 * Switches the toolbox between locked and unlocked system modes by plugging toolbox-specific
 * pieces into a generic device state changer. ChangeState must be called first: it stores the
 * hardware layer that the send step later uses, then runs setup and starts the process. The
 * overrides supply the mode-change command, error and retry texts chosen by whether the target
 * mode is locked, an optional diagnostics launcher and the failure event log.
 */
using System;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Toolbox.UserControls;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Abstract toolbox lock/unlock state change object
    /// </summary>

    public abstract class AbstractToolBoxStateChanger : AbstractDeviceStateChanger, IToolboxChangeStateTransitionHelper, IDeviceStateChangeRetry
    {
        private readonly SystemModes mNewMode;
        /// <summary>
        /// Null until ChangeState runs; SendStateChangeCommand depends on it being set.
        /// </summary>
        protected IToolboxHAL mHal;
        protected readonly ToolboxHardware mToolboxHardware;

        protected AbstractToolBoxStateChanger(SystemModes newMode, IDeviceInfoBase deviceInfoBase, bool allowShutdown, bool allowContinueWithError, bool allowCancel, ToolboxHardware toolboxHardware = null) 
            : base(deviceInfoBase, allowShutdown, allowContinueWithError, allowCancel)
        {
            mToolboxHardware = toolboxHardware;
            mNewMode = newMode;
        }

        #region call to begin

        public void ChangeState(IToolboxHAL hal)
        {
            // Stored before StartProcess so the send step has a hardware layer to talk to.
            mHal = hal;
            Setup();
            StartProcess();
        }
        #endregion

        #region call backs

        protected override string GetErrorMessage()
        {
            // Any mode that is not a locked mode is treated as an unlock, which warns about
            // pulling drawers; a lock failure instead warns to close drawers and check the key.
            if(!mNewMode.IsLockedMode())
            {
                return GUIStrings.Unlock + ": " + GUIStrings.Failed + "\n" + GUIStrings.OpenDrawerPullWarning;
            }

            return GUIStrings.Lock + ": " + GUIStrings.Failed + "\n"
                + GUIStrings.CloseDrawersWarning + "\n"
                + GUIStrings.CheckKeyWarning;
        }

        protected override string GetRetryMessage()
        {
            return GUIStrings.Retry + ": " + (mNewMode.IsLockedMode() ? GUIStrings.Lock : GUIStrings.Unlock);
        }

        protected override void SendStateChangeCommand(Action<CommandResults> callback)
        {
            mHal.SendSetSystemMode(mNewMode, callback);
        }

        protected override string SendNewModeResultLogString(CommandResults result)
        {
            return $"Send new mode {mNewMode} result: {result}";
        }

        protected override Action GetDiagnosticsLaunchCallback()
        {
            // Without the optional hardware object no diagnostics action is offered and null is
            // returned.
            if (mToolboxHardware != null)
            {
                return () => 
                {
                    // The lock diagnostics menu button is built when the action runs, not when it
                    // is returned, and selecting it opens that menu.
                    ToolboxTroubleshootingMenuVM.GetLockDiagnosticsMenuButton(mDeviceInfoBase, mToolboxHardware).SelectCommand.Execute(null);
                };
            }
            return null;
        }

        protected override void EventLogForFailedModeChange()
        {
            // The locked/unlocked split picks the matching access-log event for the failed
            // attempt.
            var eventToLog = mNewMode.IsLockedMode()
                ? AccessLogBuilder.LockFailedLock(mDeviceInfoBase.EventInfo)
                : AccessLogBuilder.LockFailedUnlock(mDeviceInfoBase.EventInfo);

            mDeviceInfoBase.SaveEventLogToDatabase(eventToLog);
        }
        #endregion
    }
}
