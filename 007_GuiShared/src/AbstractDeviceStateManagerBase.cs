using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using GuiShared.Device.LogoutMonitor;
using GuiShared.Device;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace GuiShared
{
    /// <summary>
    /// State machine shared by every device state manager: hardware init, log in, log out,
    /// spontaneous lock handling, diagnostics entry and shutdown. The device-specific steps are the
    /// abstract and virtual members.
    /// </summary>
    public abstract class AbstractDeviceStateManagerBase : NotifyPropertyChangedBase, IStateManagerBase
    {
        #region fields

        private readonly IDeviceInfoBase mDeviceInfoBase;
        protected readonly bool mDbAvailable;
        protected readonly bool mTestMode;
        protected readonly AutoLogoutMonitor mAutoLogoutMonitor;
        private AbstractLogInPermissionChecker mLogInPermissionChecker;
        private readonly object mStateLock = new object();
        private StateManagerStates mCurrentState = StateManagerStates.InitializingHardware;
        private DeviceOperatingModes mOperatingMode = DeviceOperatingModes.Normal;
        private bool mIsConnectedToService;
        private bool mSupportsLogout;
        private Action<bool> mPendingShutdown;
        private Action<ConditionCodes> mPendingDiagnosticsCallback;
        private bool[] mPermissionsBeforeAdminMode;
        private WcfEmployee mEmployeeBeforeAdminMode;
        private bool mAutoLogoutOverride;
        private StateManagerStates? mPendingReservedState;

        /// <summary>
        /// Set when the hardware login was bypassed, so logout tells the hardware about it.
        /// </summary>
        protected bool mLoggedInWithHardwareError;

        /// <summary>
        /// Set by Shutdown when the caller asked to log the user out without waiting.
        /// </summary>
        protected bool mImmediateLogoutForShutdown;

        #endregion

        #region constructor

        protected AbstractDeviceStateManagerBase(IDeviceInfoBase deviceInfo, bool testMode = false)
        {
            mDeviceInfoBase = deviceInfo;
            mTestMode = testMode;
            mDbAvailable = deviceInfo.SupportsDbAccess;

            HardwareInterface = CreateHwInterface(deviceInfo, testMode);

            BatteryMonitor = new BatteryStatusMonitor(deviceInfo);
            BatteryMonitor.SetHardwareInterface(HardwareInterface);

            mAutoLogoutMonitor = new AutoLogoutMonitor(deviceInfo);
            mAutoLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeout;
            mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent += OnDrawerOrDoorOpenTimeout;

            LogOutCommand = deviceInfo.CommandFactory.Create(x => LogOutCommandExecute(), ConditionLocations.AbstractDeviceStateManager_LogOutCommand);
            MenuCommand = deviceInfo.CommandFactory.Create(MenuCommandExecute, ConditionLocations.AbstractDeviceStateManager_MenuCommand);

            var events = deviceInfo.EventManager;
            events.GetEvent<LogInStartEvent>().Subscribe(OnLogInStartEvent, ThreadOption.BackgroundThread, true);
            events.GetEvent<BatteryStatusUpdatedEvent>().Subscribe(OnBatteryStatusUpdated, ThreadOption.UIThread, true);
            events.GetEvent<SpontaneousLockStateChangeEvent>().Subscribe(OnSpontaneousLockStateChange, ThreadOption.BackgroundThread, true);
            events.GetEvent<ServiceConnectionStatusUpdatedEvent>().Subscribe(OnServiceConnectionStatusUpdated, true);
            events.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnOperatingModeChanged, true);
        }

        #endregion

        #region abstract and virtual device steps

        protected abstract IMainHwInterface CreateHwInterface(IDeviceInfoBase deviceInfo, bool isTestMode);

        /// <summary>
        /// Runs the device's login steps; the callback gets the result.
        /// </summary>
        protected abstract void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback);

        /// <summary>
        /// Runs the device's logout; the callback gets the result, the state to enter and the time.
        /// </summary>
        protected abstract void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback);

        /// <summary>
        /// Returns the state to enter once the hardware has initialized with the given result.
        /// </summary>
        protected abstract StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result);

        protected abstract void DeviceSpecificDispose();

        public abstract string LogOutMessage { get; }

        /// <summary>
        /// Played while the device is left open past its open timeout.
        /// </summary>
        protected abstract SoundFiles DeviceOpenNagSound { get; }

        protected virtual void PlatformSpecificInitChecks() { }

        protected virtual void MenuCommandExecute(object callback) { }

        protected virtual void LogOutCommandExecute()
        {
            RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
        }

        protected virtual AbstractLogInPermissionChecker CreateLogInPermissionChecker(IDeviceInfoBase info)
        {
            return new LogInPermissionCheckerDb(info);
        }

        /// <summary>
        /// Returns true when the login result lets the session start; the default accepts the
        /// success codes and shows any other result.
        /// </summary>
        protected virtual bool DeviceHandleLogInCompleteResult(LogInCompleteData logInData)
        {
            if (IsSuccess(logInData.Result))
                return true;

            if (logInData.Result != ConditionCodes.ProcessCancelled && logInData.Result != ConditionCodes.UIRequest)
                new ErrorMessageOverlayVM(new ConditionInfo(logInData.Result, ConditionLocations.AbstractDeviceStateManagerBase_LoginHwFailed, null), mDeviceInfoBase).Launch();

            return false;
        }

        protected virtual void OnDeviceLogInCompleted(LogInCompleteData loginResult) { }

        /// <summary>
        /// Lets a device start a login by itself on entering Idle; returns true if it did.
        /// </summary>
        protected virtual bool DeviceSpecificIdleLogin(Action<LogInCompleteData> loginCompleteCallback)
        {
            return false;
        }

        /// <summary>
        /// Decides whether a requested reserved, low power or front door state is entered.
        /// </summary>
        protected virtual bool EnterDeviceReservedMode(StateManagerStates currentState)
        {
            return false;
        }

        protected virtual bool AllowStateChangeToLoggingIn(StateManagerStates currentState)
        {
            return currentState == StateManagerStates.Idle;
        }

        /// <summary>
        /// True when a user must be logged out before the shutdown may go on.
        /// </summary>
        protected virtual bool CancelShutdownRequest(StateManagerStates currentState)
        {
            return false;
        }

        protected virtual bool SupportsDiagnosticsImmediateStart(StateManagerStates currentState)
        {
            return currentState == StateManagerStates.Idle || currentState == StateManagerStates.InitHardwareFailed;
        }

        protected virtual bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
        {
            triggerLogout = false;
            return false;
        }

        protected virtual void OnCurrentStateChanged(StateManagerStates newState, StateManagerStates oldState) { }

        protected virtual void DeviceSpecificShutdownExtraFunctions() { }

        /// <summary>
        /// True lets a different employee's scan log the current employee out and log in at once.
        /// </summary>
        protected virtual bool SupportsLoggedInUserImmediateChange => false;

        /// <summary>
        /// True ignores login scans while an employee is logged in.
        /// </summary>
        protected virtual bool SuppressLogInEventsWhileLoggedIn => false;

        protected virtual bool ProcessSpontaneousLockEvents => false;

        /// <summary>
        /// False for devices whose sessions belong to other employees than the one logged in
        /// (the tool crib attendant); they start and end sessions themselves.
        /// </summary>
        protected virtual bool StartsSessionAtLogIn => true;

        protected virtual void HandleSpontaneousLockDeviceSpecific(Action<ConditionCodes> callback)
        {
            callback?.Invoke(ConditionCodes.Success);
        }

        /// <summary>
        /// Records whether the device is unsecured, in memory and in the device parameters.
        /// </summary>
        protected virtual void DeviceUnsecuredStateUpdated(bool isUnsecured)
        {
            mDeviceInfoBase.DeviceParameters.Locked = !isUnsecured;
            if (mDbAvailable)
            {
                try
                {
                    using (var connection = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
                    {
                        connection.Open();
                        new DeviceParametersDb(connection).UpdateSingleParameter(ParameterNamesDevice.DeviceIsLocked, valueBoolean: !isUnsecured);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            // A device waiting to be secured becomes available once it is.
            if (!isUnsecured && CurrentState == StateManagerStates.WaitingForFrontDoorClose && !mDeviceInfoBase.IsEmployeeLoggedIn)
                RequestStateChange(StateManagerStates.Idle);
        }

        protected virtual void OnBatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            BatteryMonitor?.BatteryStatusUpdated(newStatus);
        }

        /// <summary>
        /// Shows the hardware error; the callback gets the condition code once it is closed.
        /// </summary>
        public virtual void HandleInitializeError(ConditionInfo result, List<ConditionInfo> additionalConditions, bool isLogIn,
            Action<ConditionCodes> callback)
        {
            Log.Write(Log.Type.Error, $"Hardware initialization error {result?.Condition}, {additionalConditions?.Count ?? 0} additional conditions");
            new ErrorMessageOverlayVM(result, mDeviceInfoBase, () => callback?.Invoke(result.Condition)).Launch();
        }

        #endregion

        #region properties

        public IMainHwInterface HardwareInterface { get; private set; }

        public BatteryStatusMonitor BatteryMonitor { get; }

        public ICommand LogOutCommand { get; }

        public ICommand MenuCommand { get; }

        /// <summary>
        /// Employee whose scan is waiting for the current employee's logout.
        /// </summary>
        public WcfEmployee PendingLoginEmployee { get; private set; }

        public StateManagerStates CurrentState
        {
            get { return mCurrentState; }
            private set
            {
                StateManagerStates oldState;
                lock (mStateLock)
                {
                    oldState = mCurrentState;
                    if (oldState == value)
                        return;
                    mCurrentState = value;
                }

                Log.Write($"State changed from {oldState} to {value}");
                OnPropertyChanged(nameof(CurrentState));
                OnCurrentStateChanged(value, oldState);
                if (value == StateManagerStates.Idle)
                    OnEnteredIdle();
            }
        }

        public bool IsConnectedToService
        {
            get { return mIsConnectedToService; }
            private set
            {
                mIsConnectedToService = value;
                OnPropertyChanged(nameof(IsConnectedToService));
            }
        }

        public bool SupportsLogout
        {
            get { return mSupportsLogout; }
            protected set
            {
                mSupportsLogout = value;
                OnPropertyChanged(nameof(SupportsLogout));
            }
        }

        public virtual string CurrentStatus => $"State: {CurrentState}, OperatingMode: {mOperatingMode}, Employee: {mDeviceInfoBase.CurrentEmployee?.Id}";

        public virtual bool SupportsAudit => false;

        public virtual bool SupportsInventory => false;

        public bool IsSimulatedHardware => HardwareInterface?.IsSimulator ?? false;

        public bool IsNonStandardLogIn { get; protected set; }

        public virtual bool AreThereUnsavedChanges()
        {
            return false;
        }

        #endregion

        #region state changes

        /// <summary>
        /// Asks for a state; returns whether it was taken. Logging in and out start their processes
        /// here, reserved states ask the device.
        /// </summary>
        public bool RequestStateChange(StateManagerStates requestedState)
        {
            var currentState = CurrentState;
            switch (requestedState)
            {
                case StateManagerStates.LoggingIn:
                    if (!AllowStateChangeToLoggingIn(currentState))
                        return false;
                    CurrentState = StateManagerStates.LoggingIn;
                    return true;

                case StateManagerStates.ActiveSessionLoggingOut:
                case StateManagerStates.PermissionCheckFailedLogOut:
                    if (currentState != StateManagerStates.TerminalSessionActive)
                        return false;
                    CurrentState = requestedState;
                    StartLogOutProcess(OnLogOutProcessCompleted);
                    return true;

                case StateManagerStates.eDeviceReserved when currentState == StateManagerStates.TerminalSessionActive:
                    // The device is reserved once the employee is logged out.
                    mPendingReservedState = requestedState;
                    return RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);

                case StateManagerStates.WaitingForFrontDoorClose:
                case StateManagerStates.eDeviceReserved:
                case StateManagerStates.eDeviceLowPower:
                    if (!EnterDeviceReservedMode(currentState))
                        return false;
                    CurrentState = requestedState;
                    return true;

                default:
                    CurrentState = requestedState;
                    return true;
            }
        }

        private void OnEnteredIdle()
        {
            if (mPendingReservedState is StateManagerStates reservedState)
            {
                mPendingReservedState = null;
                if (RequestStateChange(reservedState))
                    return;
            }

            if (PendingLoginEmployee != null)
            {
                var employee = PendingLoginEmployee;
                PendingLoginEmployee = null;
                OnLogInStartEvent(employee);
            }
            else if (mPendingShutdown == null)
            {
                // A login the device starts by itself (e.g. a stored audit login) reports like any
                // other.
                DeviceSpecificIdleLogin(OnLogInProcessCompleted);
            }
        }

        #endregion

        #region hardware init

        /// <summary>
        /// Initializes (again) the hardware; the state follows the result.
        /// </summary>
        public void Reinitialize()
        {
            CurrentState = StateManagerStates.InitializingHardware;
            PlatformSpecificInitChecks();

            if (mLogInPermissionChecker == null)
                mLogInPermissionChecker = CreateLogInPermissionChecker(mDeviceInfoBase);

            HardwareInterface.Initialize(OnInitHardwareResult);
        }

        private void OnInitHardwareResult(ConditionInfo result)
        {
            Log.Write($"Hardware initialization result: {result?.Condition}");
            var nextState = OnInitHardwareResultSpecific(result);

            if (result == null || IsSuccess(result.Condition))
            {
                CurrentState = nextState;
                return;
            }

            CurrentState = StateManagerStates.InitHardwareFailed;
            HandleInitializeError(result, HardwareInterface.AdditionalConditions, false, code =>
            {
                if (IsSuccess(code))
                    CurrentState = nextState;
            });
        }

        /// <summary>
        /// A hardware failure that can't be retried: the user is told and the window does a hard
        /// reinitialize.
        /// </summary>
        public static void RequestHardErrorRecovery(ConditionLocations location, IDeviceInfoBase info)
        {
            Log.Write(Log.Type.Error, $"Hard error recovery requested from {location}");
            new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.HardwareCommunicationsError, location, null), info, () =>
            {
                if (info.IsEmployeeLoggedIn)
                    info.EndSession(DateTime.UtcNow);
                info.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo { IsHardReinit = true });
            }).Launch();
        }

        #endregion

        #region log in / log out

        private void OnLogInStartEvent(WcfEmployee employee)
        {
            if (mDeviceInfoBase.IsEmployeeLoggedIn)
            {
                if (SuppressLogInEventsWhileLoggedIn || !SupportsLoggedInUserImmediateChange)
                {
                    Log.Write($"Ignoring login of {employee?.Id} while {mDeviceInfoBase.CurrentEmployee?.Id} is logged in");
                    return;
                }

                // The new employee logs in once the current one is logged out.
                PendingLoginEmployee = employee;
                RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
                return;
            }

            if (!RequestStateChange(StateManagerStates.LoggingIn))
            {
                Log.Write($"Login of {employee?.Id} not allowed in state {CurrentState}");
                return;
            }

            StartLogInProcess(employee, OnLogInProcessCompleted);
        }

        private void OnLogInProcessCompleted(LogInCompleteData logInData)
        {
            if (!DeviceHandleLogInCompleteResult(logInData))
            {
                CurrentState = StateManagerStates.Idle;
                return;
            }

            mLoggedInWithHardwareError = logInData.HardwareBypassed;

            bool[] permissions = null;
            if (mDbAvailable)
            {
                using (var connection = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
                {
                    connection.Open();
                    permissions = new ProfileDb(connection, false).GetEmployeeCombinedPermissions(logInData.Employee.Id, mDeviceInfoBase.DeviceLocation.Id);
                }
            }

            mDeviceInfoBase.SetLoggedInEmployee(logInData.Employee, permissions);
            if (StartsSessionAtLogIn)
                mDeviceInfoBase.StartSession(logInData);
            CurrentState = StateManagerStates.TerminalSessionActive;
            OnDeviceLogInCompleted(logInData);
        }

        private void OnLogOutProcessCompleted(ConditionCodes result, StateManagerStates nextState, DateTime timeStamp)
        {
            if (!IsSuccess(result))
                Log.Write(Log.Type.Warning, $"Logout result {result} ({ConditionLocations.AbstractDeviceStateManagerBase_LogoutHwFailed})");

            mLoggedInWithHardwareError = false;
            if (mDeviceInfoBase.IsEmployeeLoggedIn)
            {
                if (StartsSessionAtLogIn)
                    mDeviceInfoBase.EndSession(timeStamp);
                mDeviceInfoBase.SetLoggedOutEmployee();
            }

            CurrentState = nextState;

            if (mPendingDiagnosticsCallback != null)
            {
                var diagnosticsCallback = mPendingDiagnosticsCallback;
                mPendingDiagnosticsCallback = null;
                diagnosticsCallback(ConditionCodes.Success);
            }

            if (mPendingShutdown != null)
            {
                var shutdown = mPendingShutdown;
                mPendingShutdown = null;
                shutdown(true);
            }
        }

        private void OnInactivityTimeout()
        {
            if (mDeviceInfoBase.IsEmployeeLoggedIn && !mAutoLogoutOverride)
            {
                Log.Write("Inactivity timeout, logging out");
                LogOutCommandExecute();
            }
        }

        private void OnDrawerOrDoorOpenTimeout()
        {
            mDeviceInfoBase.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(DeviceOpenNagSound, null, SoundInfo.PlayOptions.Nag));
        }

        #endregion

        #region events

        private void OnServiceConnectionStatusUpdated(bool isConnected)
        {
            IsConnectedToService = isConnected;
        }

        private void OnOperatingModeChanged(DeviceOperatingModes mode)
        {
            mOperatingMode = mode;
        }

        private void OnSpontaneousLockStateChange(bool isLocked)
        {
            if (!ProcessSpontaneousLockEvents || !mOperatingMode.ProcessSpontaneousLockEvents())
                return;

            if (!isLocked && !mDeviceInfoBase.IsEmployeeLoggedIn)
            {
                Log.Write(Log.Type.Warning, "Spontaneous unlock with nobody logged in");
                DeviceUnsecuredStateUpdated(true);
                HandleSpontaneousLockDeviceSpecific(code =>
                    Log.Write($"Unlocked recovery result {code} ({ConditionLocations.AbstractDeviceStateManagerBase_OnUnlockedRecoveryResult})"));
            }
            else if (isLocked && !mDeviceInfoBase.IsEmployeeLoggedIn)
            {
                DeviceUnsecuredStateUpdated(false);
            }
        }

        #endregion

        #region diagnostics and admin mode

        // Diagnostics report a start with ConditionCodes.Success.

        public void StartSpecialDiagnosticsMode(Action<ConditionCodes> callback)
        {
            var currentState = CurrentState;
            if (SupportsDiagnosticsImmediateStart(currentState))
            {
                callback?.Invoke(ConditionCodes.Success);
            }
            else if (SupportsDiagnosticsDelayedStart(currentState, out bool triggerLogout))
            {
                if (triggerLogout)
                {
                    mPendingDiagnosticsCallback = callback;
                    RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
                }
                else
                {
                    callback?.Invoke(ConditionCodes.Success);
                }
            }
            else
            {
                callback?.Invoke(ConditionCodes.DiagnosticsProcessRequired);
            }
        }

        public void EndSpecialDiagnosticsMode()
        {
            mPendingDiagnosticsCallback = null;
            if (!mDeviceInfoBase.IsEmployeeLoggedIn && CurrentState != StateManagerStates.InitHardwareFailed)
                CurrentState = StateManagerStates.Idle;
        }

        public void StartSessionDuringDiagnostics(string logMessage)
        {
            mDeviceInfoBase.StartSession(new LogInCompleteData { Employee = mDeviceInfoBase.CurrentEmployee, SpecialLogData = logMessage });
        }

        public void EndSessionDuringDiagnostics(DateTime timeStamp)
        {
            mDeviceInfoBase.EndSession(timeStamp, true);
        }

        /// <summary>
        /// Lets an administrator act at the device for the employee logged in (or nobody); turning
        /// it off restores the previous employee and closes the overlays unless keepOverlaysOpen.
        /// autoLogoutOverride keeps the inactivity timeout from logging out while it is on.
        /// </summary>
        public void SetSpecialAdminMode(WcfEmployee employee, bool isEnabled, bool keepOverlaysOpen = false, bool autoLogoutOverride = false)
        {
            mAutoLogoutOverride = isEnabled && autoLogoutOverride;

            if (isEnabled)
            {
                mEmployeeBeforeAdminMode = mDeviceInfoBase.IsEmployeeLoggedIn ? mDeviceInfoBase.CurrentEmployee : null;
                mPermissionsBeforeAdminMode = mDeviceInfoBase.IsEmployeeLoggedIn ? new List<bool>(mDeviceInfoBase.CurrentEmployeePermissionsAtDevice).ToArray() : null;

                bool[] permissions = null;
                if (mDbAvailable)
                {
                    using (var connection = DalFactory.GetDbConnection(mDeviceInfoBase.DbConnectionString))
                    {
                        connection.Open();
                        permissions = new ProfileDb(connection, false).GetEmployeeCombinedPermissions(employee.Id, mDeviceInfoBase.DeviceLocation.Id);
                    }
                }

                mDeviceInfoBase.SetLoggedInEmployee(employee, permissions);
            }
            else if (mEmployeeBeforeAdminMode != null)
            {
                if (!keepOverlaysOpen)
                    mDeviceInfoBase.CloseAllOverlays(OverlayFinishTypes.HardCancel);
                mDeviceInfoBase.SetLoggedInEmployee(mEmployeeBeforeAdminMode, mPermissionsBeforeAdminMode);
                mEmployeeBeforeAdminMode = null;
                mPermissionsBeforeAdminMode = null;
            }
            else
            {
                if (!keepOverlaysOpen)
                    mDeviceInfoBase.CloseAllOverlays(OverlayFinishTypes.HardCancel);
                mDeviceInfoBase.SetLoggedOutEmployee();
            }
        }

        #endregion

        #region shutdown and dispose

        public void Shutdown(bool removePower, bool immediateLogout, bool emergencyShutdown, bool doNotWaitForLogoutDuringShutdown, Action<bool> callback)
        {
            mImmediateLogoutForShutdown = immediateLogout;

            Action<bool> shutdownHardware = loggedOut =>
            {
                DeviceSpecificShutdownExtraFunctions();
                HardwareInterface.Shutdown(removePower, emergencyShutdown, code => callback?.Invoke(IsSuccess(code)));
            };

            if (mDeviceInfoBase.IsEmployeeLoggedIn && CurrentState == StateManagerStates.TerminalSessionActive && !doNotWaitForLogoutDuringShutdown)
            {
                // A device that cancels the request leaves the decision to the user.
                if (CancelShutdownRequest(CurrentState))
                {
                    callback?.Invoke(false);
                    return;
                }

                mPendingShutdown = shutdownHardware;
                RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
                return;
            }

            shutdownHardware(false);
        }

        public bool CancelShutdown()
        {
            if (mPendingShutdown == null)
                return false;

            mPendingShutdown = null;
            return true;
        }

        public virtual void Dispose()
        {
            var events = mDeviceInfoBase.EventManager;
            events.GetEvent<LogInStartEvent>().Unsubscribe(OnLogInStartEvent);
            events.GetEvent<BatteryStatusUpdatedEvent>().Unsubscribe(OnBatteryStatusUpdated);
            events.GetEvent<SpontaneousLockStateChangeEvent>().Unsubscribe(OnSpontaneousLockStateChange);
            events.GetEvent<ServiceConnectionStatusUpdatedEvent>().Unsubscribe(OnServiceConnectionStatusUpdated);
            events.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnOperatingModeChanged);

            DeviceSpecificDispose();

            mLogInPermissionChecker?.Dispose();
            mLogInPermissionChecker = null;
            mAutoLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeout;
            mAutoLogoutMonitor.DrawerOrDoorOpenTimeoutEvent -= OnDrawerOrDoorOpenTimeout;
            mAutoLogoutMonitor.Dispose();
            BatteryMonitor?.Dispose();
        }

        #endregion

        protected static bool IsSuccess(ConditionCodes code)
        {
            return code == ConditionCodes.Success;
        }
    }
}
