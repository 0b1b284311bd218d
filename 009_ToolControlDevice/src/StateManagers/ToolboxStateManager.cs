/*
 * Drives a toolbox-type device through login, logout, audit, low-power and lock recovery by
 * overriding hooks of AbstractDeviceStateManager. Init creates a DrawerStateMonitor, connects
 * drawer-change events to the auto-logout monitor, and chooses between Idle and waiting for the
 * front door. Logout decides whether cameras sleep from battery status and any pending login, then
 * saves archive images from the returned data before calling the chained callback. StartAudit
 * stores the last login data with AuditMode set and requests the reserved state. From Idle,
 * EnterDeviceReservedMode switches the hardware to low power and then requests Idle, where
 * DeviceSpecificIdleLogin replays the stored audit login and a completed audit triggers logout.
 * Private flags carry state across these steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.Audit;
using ToolControlDevice.Hardware.Toolbox.LockDiagnostics;
using ToolControlDevice.Login;
using ToolControlDevice.Tools;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.StateManagers
{
    public class ToolboxStateManager : AbstractDeviceStateManager, ISmartDeviceStateManager
    {
        public override bool SupportsAudit { get; } = true;

        public ToolboxStateManager(IDeviceInfo deviceInfo, bool testMode = false) : base(deviceInfo, testMode)
        {
        }

        protected override void DeviceSpecificDispose()
        {
            // Removes the same handler that OnInitHardwareResultSpecific adds, with the same null
            // check on the provider.
            if(((ToolboxHardware)HardwareInterface).HardwareLayer.DrawerStateChangeProvider != null)
                ((ToolboxHardware)HardwareInterface).HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent -= mAutoLogoutMonitor.DrawerStateChanged;

            ((HardwareMonitor as DrawerStateMonitor))?.Dispose();
            // After disposal ProcessSpontaneousLockEvents reports false until a later successful
            // init sets the flag again.
            mInitAllowsProcessingSpontaneousLockEvents = false;
        }

        /// <summary>
        /// Hides the base property behind a typed view; the getter yields null if the base manager
        /// is not a ToolListDeviceVM.
        /// </summary>
        public new ToolListDeviceVM ToolListManager
        {
            get { return base.ToolListManager as ToolListDeviceVM; }
            protected set { base.ToolListManager = value; }
        }

        public override string LogOutMessage
        {
            get { return LocalizedText.GUIStrings.LogoutClick; }
        }

        /// <summary>
        /// Adds the hardware-error login flag and the camera target intensity to the base text; the
        /// intensity prints empty when the hardware is not a ToolboxHardware.
        /// </summary>
        public override string CurrentStatus =>
            $"{base.CurrentStatus}, {nameof(mLoggedInWithHardwareError)}: {mLoggedInWithHardwareError}; CameraTargetIntensity: {(HardwareInterface as ToolboxHardware)?.CameraTargetIntensity}; ";

        #region Log In/Out

        protected override SoundFiles DeviceOpenNagSound => (SoundFiles)612;

        /// <summary>
        /// Low power is requested only when status is known, DoNotSleepCameras is false and cameras
        /// are still awake. For example, with AC_Present false, no recoverable charge error and
        /// awake cameras, eDeviceLowPower is requested before the base handling runs.
        /// </summary>
        protected override void OnBatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            if(newStatus != null && !DoNotSleepCameras(newStatus) && !mCamerasSlept)
                RequestStateChange(StateManagerStates.eDeviceLowPower);

            base.OnBatteryStatusUpdated(newStatus);
        }

        protected override bool SupportsLoggedInUserImmediateChange => true;

        protected override void OnDeviceLogInCompleted(LogInCompleteData loginResult)
        {
            // If login happened with a hardware error, the cameras stay marked asleep.
            if(!mLoggedInWithHardwareError)
                mCamerasSlept = false;

            mLastLoginData = loginResult;
            // Clearing this makes the stored audit login single-use, so the next idle login does
            // not replay it.
            mAuditLoginData = null;

            if(loginResult.AuditMode)
            {
                // Switches the tool list to its all-users view before the audit starts; when the
                // audit finishes, OnAuditCompleted logs out.
                ToolListManager.ToggleCurrentUserAllUsersCommand.Execute(null);
                new ToolboxAuditManager(mDeviceInfo, OnAuditCompleted).Launch();
            }
        }

        protected override bool DeviceSpecificIdleLogin(Action<LogInCompleteData> loginCompleteCallback)
        {
            // Set only by StartAudit and cleared by each completed login and by a delayed
            // diagnostics start, so an ordinary idle returns false and leaves login to the base
            // class.
            if(mAuditLoginData != null)
            {
                new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(mAuditLoginData, loginCompleteCallback);
                return true;
            }

            return false;
        }

        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            // Cameras sleep only on battery power with known status and no employee waiting to log
            // in; a null status keeps them awake.
            bool shouldSleepCameras = !DoNotSleepCameras(BatteryMonitor?.Status) && PendingLoginEmployee == null;
            mCamerasSlept = shouldSleepCameras;

            HardwareInterface.LogOut(shouldSleepCameras, mLoggedInWithHardwareError, HardwareMonitor, (x, y) => OnLogOutCompleted(x, y, callback), mSuppressNextLogoutAlertWarning);
            // The suppress flag covers just this one logout, the one that follows StartAudit,
            // OnAuditCompleted or a delayed diagnostics start.
            mSuppressNextLogoutAlertWarning = false;
        }

        private void OnLogOutCompleted(ConditionCodes result, object logOutData, Action<ConditionCodes, StateManagerStates, DateTime> chainedCallback)
        {
            // One UTC timestamp serves both the archive image save and the chained callback.
            DateTime logOutCompleteTime = DateTime.UtcNow;

            if(logOutData is ToolboxLogoutData toolboxLogoutData)
            {
                if(toolboxLogoutData.ImageSet != null)
                {
                    // Only the first calibration entry is passed; an empty list or a set that is
                    // not a List gives null.
                    var calData = ((ToolboxHardware)HardwareInterface).HardwareLayer.CameraCalibrationDataSet is List<CameraCalibrationData> calDataList && calDataList.Count > 0 ? calDataList[0] : null;
                    int numImagesSaved = ArchiveImageSaver.SaveImageSet(toolboxLogoutData.ImageSet, mDeviceInfo, logOutCompleteTime, calData);
                    Common.Log.Write($"Saved {numImagesSaved} archive images");
                }
                else
                    Common.Log.Write(Common.Log.Type.Warning, "No image set to save");
            }

            // The next state is always Idle, whatever the logout result.
            chainedCallback?.Invoke(result, StateManagerStates.Idle, logOutCompleteTime);
        }

        protected override bool EnterDeviceReservedMode(StateManagerStates currentState)
        {
            // Reserved mode is entered only from Idle and only on hardware that can set its system
            // mode; cameras are marked asleep because the switch goes to low power.
            if(currentState == StateManagerStates.Idle)
            {
                var thbox = (ToolboxHardware)HardwareInterface;
                if(!thbox.HardwareLayer.SupportsSetSystemMode)
                    return false;

                mCamerasSlept = true;
                thbox.SwitchFromIdleToLowPower(OnLowPowerSwitchCompleted);
                return true;
            }

            return false;
        }

        private void OnLowPowerSwitchCompleted(ConditionCodes result)
        {
            // The switch result is ignored; Idle is requested in every case.
            RequestStateChange(StateManagerStates.Idle);
        }

        #endregion

        #region Lock/Unlock
        protected override void DeviceUnsecuredStateUpdated(bool isUnsecured)
        {
            // An unsecured device makes every drawer's state untrusted; the monitor exists only
            // once init has run.
            if(isUnsecured && HardwareMonitor != null)
                ((DrawerStateMonitor)HardwareMonitor).MarkAllDrawersSuspect();

            base.DeviceUnsecuredStateUpdated(isUnsecured);
        }
        /// <summary>
        /// False from construction until init succeeds, and again after disposal.
        /// </summary>
        protected override bool ProcessSpontaneousLockEvents => mInitAllowsProcessingSpontaneousLockEvents;

        #endregion

        #region Diagnostics

        public override void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogInAttempt, Action<ConditionCodes> resultCallback)
        {
            // The toolbox handler gets the first chance, and the base handling runs only when it
            // returns false.
            if(!InitErrorHandlerToolbox.HandleHardwareInitError((ToolboxHardware)HardwareInterface, isLogInAttempt, resultCallback))
                base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
        }

        #endregion

        #region State Management

        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            bool unlockedAtStartup = false;
            // The monitor is created for every init result, so HardwareMonitor is set after any
            // init attempt; the change is announced for bindings.
            HardwareMonitor = new DrawerStateMonitor(mDeviceInfo);
            OnPropertyChanged("HardwareMonitor");
            // The startup-open warning is treated like success, so monitors are wired and lock
            // events allowed in both cases.
            if(result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.eDevice_UnexpectedOpenAtStartupWarning)
            {
                var hardware = (ToolboxHardware)HardwareInterface;
                unlockedAtStartup = hardware.HardwareLayer.LockStatusInterface.WasUnlockedAtStartupSticky;

                var drawerMonitor = (DrawerStateMonitor)HardwareMonitor;
                drawerMonitor.HardwareLayerInitialized(hardware.HardwareLayer); //set monitors
                // Parameters not locked: all drawers become suspect. Locked with no sticky unlock:
                // the secured state is reported. Locked with a sticky unlock: neither happens, and
                // the method returns WaitingForFrontDoorClose.
                if(!mDeviceInfo.DeviceParameters.Locked)
                    drawerMonitor.MarkAllDrawersSuspect();
                else if(unlockedAtStartup == false)
                    DeviceUnsecuredStateUpdated(false);
                if(hardware.HardwareLayer.DrawerStateChangeProvider != null)
                    hardware.HardwareLayer.DrawerStateChangeProvider.DrawerStateChangedEvent += mAutoLogoutMonitor.DrawerStateChanged;

                mInitAllowsProcessingSpontaneousLockEvents = true;
            }

            // skip Idle if unexpected unlock
            return unlockedAtStartup ? StateManagerStates.WaitingForFrontDoorClose : StateManagerStates.Idle;
        }

        protected override bool CancelShutdownRequest(StateManagerStates currentState)
        {
            // A shutdown is cancelled only during an active terminal session, and only when no
            // immediate logout for shutdown is set.
            return !mImmediateLogoutForShutdown && currentState == StateManagerStates.TerminalSessionActive;
        }

        protected override bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
        {
            // Logout is always requested; a delayed start is accepted only from an active session,
            // dropping any pending audit relogin and muting that logout's alert warning.
            triggerLogout = true;
            if(currentState == StateManagerStates.TerminalSessionActive)
            {
                mAuditLoginData = null;
                mSuppressNextLogoutAlertWarning = true;
                return true;
            }

            return false;
        }

        private bool mInitAllowsProcessingSpontaneousLockEvents;
        private LogInCompleteData mLastLoginData;
        private LogInCompleteData mAuditLoginData;
        private bool mSuppressNextLogoutAlertWarning;
        private bool mCamerasSlept;

        public override ConditionCodes StartAudit()
        {
            var thbox = (ToolboxHardware)HardwareInterface;
            // Both checks return an error before any state is changed.
            if(thbox.LogOutPending)
                return ConditionCodes.eUserDisconnectInProgressError;

            if(!thbox.HardwareLayer.SupportsSetSystemMode)
                return ConditionCodes.eGUIFeatureNotAvailableInDeviceVersion;

            // The audit relogin reuses the last login's data with AuditMode set, and the logout
            // warning is muted for the logout that comes before it.
            mAuditLoginData = mLastLoginData.Copy();
            mAuditLoginData.AuditMode = true;
            mSuppressNextLogoutAlertWarning = true;
            RequestStateChange(StateManagerStates.eDeviceReserved);

            return ConditionCodes.Success;
        }

        private void OnAuditCompleted()
        {
            // Ends the audit session with a logout whose alert warning is muted, while camera
            // sleep is decided as usual.
            mSuppressNextLogoutAlertWarning = true;
            LogOutCommandExecute();
        }

        protected override void HandleSpontaneousLockDeviceSpecific(Action<ConditionCodes> callback)
        {
            // The recovery helper drives a state change on the hardware layer and reports its
            // outcome through the callback.
            var hardware = HardwareInterface as ToolboxHardware;
            if(hardware != null)
                new ToolboxLockedRecoveryHelper(mDeviceInfo, hardware, callback).ChangeState(hardware.HardwareLayer);
        }

        #endregion

        #region Sleep

        private bool DoNotSleepCameras(BatteryControlStatus status)
        {
            if(status == null)
                return true; // be safe and don't sleep cameras

            // Cameras stay awake on AC power or when the external battery has a recoverable charge
            // error.
            return status.AC_Present || status.ExternalBatteryHasRecoverableChargeError;
        }
        #endregion

        #region ISmartDeviceStateManager
        /// <summary>
        /// These explicit interface members forward to the inherited members of the same names.
        /// </summary>
        bool ISmartDeviceStateManager.IsConnectedToService => IsConnectedToService;

        ICommand ISmartDeviceStateManager.LogOutCommand => LogOutCommand;

        ICommand ISmartDeviceStateManager.MenuCommand => MenuCommand;

        GuiShared.Device.Hardware.BatteryStatus.BatteryStatusMonitor ISmartDeviceStateManager.BatteryMonitor
        {
            get { return BatteryMonitor; }
        }

        #endregion
    }
}
