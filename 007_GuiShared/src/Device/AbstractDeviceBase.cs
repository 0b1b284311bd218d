/*
 * Runs one device GUI through its whole life: construction, startup, login sessions, shutdown
 * requests and teardown. The constructors record the initializer results, configuration and
 * parameters, and they subscribe to update and shutdown events unless test mode is on. Initialize
 * runs InitializeInner under an exception handler. InitializeInner handles an initialization
 * error, starts new-device setup, or runs the normal startup. Normal startup loads the device and
 * location, checks for an improper last shutdown, starts the one-minute heartbeat, assigns the
 * hardware layer and creates the monitors. The heartbeat marks the stored shutdown flag false,
 * Dispose marks it true, and the next startup reads that flag to log an improper shutdown.
 */
using Common.EventAggregator.Events;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System;
using Common;
using Common.Timers;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Threading;
using GuiShared.Device.Tools;
using System.ServiceModel;
using ToolControlSystem.FileTransfer;
using System.IO;
using static GuiShared.Events;

namespace GuiShared.Device
{
    /// <summary>
    /// Base class for any set of GUIs that are considered "a device"
    /// </summary>
    public abstract class AbstractDeviceBase : AbstractDisplayManagerBase, IDeviceInfoBase
    {
        /// <summary>
        /// Starts as the locked placeholder employee, and EndSession sets it back to that same
        /// value when a session ends.
        /// </summary>
        private WcfEmployee mSessionEmployee = EmployeeDefaults.EmployeeLocked;
        /// <summary>
        /// The permissions used while nobody is logged in. The constructor and SetLoggedOutEmployee
        /// assign this same array instance to CurrentEmployeePermissionsAtDevice, so any change to
        /// its elements changes what the locked state grants.
        /// </summary>
        protected bool[] mLockedUserPermissions = ProfileDb.GetDefaultPermissionsArray();

        #region Abstract state managers and properties

        public abstract IStateManagerBase HardwareLayerBase { get; }
        /// <summary>
        /// When true and setup is required, InitializeInner does not launch the setup process. It
        /// logs a warning, loads the location and event info, and assigns the hardware layer
        /// instead.
        /// </summary>
        public abstract bool DeferInitErrorHandling { get; }
        /// <summary>
        /// Passed as a callback, together with GetOsInfoForDeviceDb, to
        /// DeviceDb.UpdateEquipmentInformation each time the device location info is loaded.
        /// </summary>
        protected abstract string GetProcessorInfoForDeviceDb();
        /// <summary>
        /// Called only when there is no initialization error. Its RequiresSetup result decides
        /// between the setup path and the normal startup path.
        /// </summary>
        protected abstract AbstractNewDeviceSetup GetNewDeviceSetupManager();
        /// <summary>
        /// Called by OnShutdownRequest only when no shutdown is in progress. The returned handler
        /// is kept until a later request cancels it.
        /// </summary>
        protected abstract IShutdownHandler GetShutdownHandler(ShutdownRequestInfo shutdownRequest);
        /// <summary>
        /// Created only on the normal startup path, after the hardware layer is assigned.
        /// </summary>
        protected abstract AbstractDateChangeMonitor CreateDateChangeMonitor();
        /// <summary>
        /// The last step of normal startup, run after the monitors are created and drive
        /// diagnostics have started.
        /// </summary>
        protected abstract void InitializeSubClass();
        /// <summary>
        /// Called on both the deferred-setup path and the normal path, each time after the device
        /// location info has been loaded.
        /// </summary>
        protected abstract void AssignHardwareLayer();
        /// <summary>
        /// Called right after the mutex check, before any init error or setup handling, so the
        /// login listener exists on every path that gets past the mutex.
        /// </summary>
        protected abstract ILogInScanManager CreateLogInListenerMananager();

        #endregion

        /// <summary>
        /// Production constructor. It forwards the initializer results with test mode and
        /// stand-alone mode both off, so the event subscriptions in the shared constructor are
        /// made.
        /// </summary>
        protected AbstractDeviceBase(DeviceInitializerResults initResults, IDisplayManagerBaseBuilder platformSpecificBuilder,
            IDisplayManagerBaseOperations platformSpecificOperations) :
            this(initResults.ApplicationType, initResults.GuiType, initResults.DbConnectionString, initResults.ProgramMutex,
            platformSpecificBuilder, platformSpecificOperations, false, false, initResults.InitializationError, 
            initResults.Config, initResults.ConfigOverrides, initResults.Parameters)
        {}

        /// <param name="testConfig">null indicates use default</param>
        protected AbstractDeviceBase(ApplicationTypes applicationType, GuiTypes guiType, ToolControlSystem.Enums.DeviceHardwareTypes hardwareType,
            DbConnectionStringBuilder dbConnectionString, IDisplayManagerBaseBuilder platformSpecificBuilder,
            IDisplayManagerBaseOperations platformSpecificOperations, bool enableStandAloneMode,
            WcfConfig testConfig = null, WcfDeviceParameters testDeviceParams = null) : 
            this(applicationType, guiType, dbConnectionString, null, platformSpecificBuilder,
                platformSpecificOperations, true, enableStandAloneMode,
                null, testConfig ?? AbstractDeviceInitializer.GetDefaultDeviceConfig(), new DeviceConfigOverrideFileSettings(),
                testDeviceParams ?? GetTestDeviceParameters(hardwareType))
        {}

        /// <summary>
        /// Returns the default device parameters with only the hardware type replaced by the given
        /// value.
        /// </summary>
        static WcfDeviceParameters GetTestDeviceParameters(ToolControlSystem.Enums.DeviceHardwareTypes hardwareType)
        {
            var parameters = AbstractDeviceInitializer.GetDefaultDeviceParameters();
            parameters.HardwareConfig = hardwareType;
            return parameters;
        }

        /// <summary>
        /// Shared constructor. SupportsDbAccess is fixed here from whether a connection string was
        /// supplied. Both the selected language and the default language come from the config, so
        /// SetSelectedLanguage(null) later falls back to this value until a location update changes
        /// it.
        /// </summary>
        private AbstractDeviceBase(ApplicationTypes applicationType, GuiTypes guiType, 
            DbConnectionStringBuilder dbConnectionString, Mutex mutex, IDisplayManagerBaseBuilder platformSpecificBuilder, 
            IDisplayManagerBaseOperations platformSpecificOperations, bool enableTestMode, bool enableStandAloneMode,
            ToolControlException initResults, WcfConfig deviceConfig, DeviceConfigOverrideFileSettings configOverride, 
            WcfDeviceParameters deviceParameters) : 
            base(applicationType, guiType, dbConnectionString, mutex, platformSpecificBuilder, platformSpecificOperations,
                enableTestMode, enableStandAloneMode)
        {
            mInitializationError = initResults;
            SupportsDbAccess = DbConnectionString != null;
            DeviceConfig = deviceConfig;
            ConfigOverrides = configOverride;
            DeviceParameters = deviceParameters;
            SelectedLanguage = deviceConfig.Language;
            mDefaultLanguage = deviceConfig.Language;
            CurrentEmployeePermissionsAtDevice = mLockedUserPermissions;

            // In test mode no handlers are subscribed. Dispose still unsubscribes all four without
            // checking test mode.
            if (!enableTestMode)
            {
                // Employee updates and shutdown requests are handled on a background thread.
                // Location and service parameter updates use the default thread option.
                EventManager.GetEvent<Events.EmployeeUpdateEvent>().Subscribe(
                    OnEmployeeUpdatedEvent, ThreadOption.BackgroundThread);
                EventManager.GetEvent<Events.LocationUpdateEvent>().Subscribe(OnLocationUpdated);
                EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Subscribe(OnServiceParametersUpdated);
                EventManager.GetEvent<ShutdownRequestEvent>().Subscribe(OnShutdownRequest, ThreadOption.BackgroundThread);
            }
        }

        /// <summary>
        /// Unsubscribes first, so no update or shutdown handler starts while the monitors and ID
        /// cards are being torn down. Each disposed member is set to null, so a second Dispose
        /// skips it.
        /// </summary>
        public override void Dispose()
        {
            EventManager.GetEvent<Events.LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            EventManager.GetEvent<Events.EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdatedEvent);
            EventManager.GetEvent<Events.ServiceParametersUpdateEvent>().Unsubscribe(OnServiceParametersUpdated);
            EventManager.GetEvent<ShutdownRequestEvent>().Unsubscribe(OnShutdownRequest);

            // The heartbeat timer is stopped before the final database write below. This stops a
            // late heartbeat from writing the shutdown flag back to false after it has been set
            // true.
            if (mPeriodicTimer != null)
            {
                mPeriodicTimer.Stop();
                mPeriodicTimer.Dispose();
                mPeriodicTimer = null;
            }

            if (mDriveDiagnosticsMonitor != null)
            {
                mDriveDiagnosticsMonitor.Dispose();
                mDriveDiagnosticsMonitor = null;
            }

            if (mScheduledRebootMonitor != null)
            {
                mScheduledRebootMonitor.Dispose();
                mScheduledRebootMonitor = null;
            }

            // Disposes every tool status monitor, then drops the list.
            if (mToolStatusMonitors != null)
            {
                foreach (var monitor in mToolStatusMonitors)
                {
                    monitor.Dispose();
                }

                mToolStatusMonitors = null;
            }

            if (mMaintenanceMonitor != null)
            {
                mMaintenanceMonitor.Dispose();
                mMaintenanceMonitor = null;
            }

            if (mDateChangeMonitor != null)
            {
                mDateChangeMonitor.Dispose();
                mDateChangeMonitor = null;
            }

            if (SessionEmployeeIdCardVM != null)
            {
                SessionEmployeeIdCardVM.Dispose();
                SessionEmployeeIdCardVM = null;
            }

            if (LocationIdCardVM != null)
            {
                LocationIdCardVM.Dispose();
                LocationIdCardVM = null;
            }

            if (DeviceLocationIdCard != null)
            {
                DeviceLocationIdCard.Dispose();
                DeviceLocationIdCard = null;
            }

            if (LogInListenerManager != null)
            {
                LogInListenerManager.Dispose();
                LogInListenerManager = null;
            }

            // Uses the same argument positions as the heartbeat write: the current time as
            // heartbeat time, no employee, and a shutdown flag of true. A failure is only logged,
            // so teardown still reaches base.Dispose. If this write never happens, the next
            // startup finds the flag false and logs an improper shutdown.
            if (SupportsDbAccess)
            {
                try
                {
                    using (var connection = DalFactory.GetDbConnection(DbConnectionString))
                    {
                        connection.Open();
                        DeviceParametersDb db = new DeviceParametersDb(connection);
                        db.UpdateSingleParameter(ParameterNamesDevice.ProperShutdown, null, DateTime.UtcNow, null, null, true, false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            // Drops any in-progress shutdown handler, so no handler is kept after teardown.
            mCurrentShutdownHandler = null;

            base.Dispose();
        }
        
        /// <summary>
        /// Callers run this after construction. Any condition raised during InitializeInner is
        /// routed to an error overlay, and closing that overlay sends a HardAppClose shutdown
        /// request through OnShutdownRequest.
        /// </summary>
        public void Initialize()
        {
            Action<ConditionInfo> errorCallback = error =>
            {
                new ErrorMessageOverlayVM(error, this, () =>
                {
                    OnShutdownRequest(new ShutdownRequestInfo(ShutdownTypes.HardAppClose, @"Initialization error"));
                }).Launch();
            };

            ExceptionHelper.ExceptionHandlerErrorCallback(ConditionLocations.gui10, errorCallback, InitializeInner);
        }

        /// <summary>
        /// Returns the OS version string, or null if reading it throws. It is passed as a callback
        /// for the equipment information update.
        /// </summary>
        protected virtual string GetOsInfoForDeviceDb()
        {
            try
            {
                return Environment.OSVersion.ToString();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Only a DatabaseCorrupted condition is handled here, by prompting the user with recovery
        /// options. Any other condition is rethrown to the caller, so subclasses that handle more
        /// conditions override this method.
        /// </summary>
        protected virtual void HandleInitCondition(ToolControlException initCondition)
        {
            if (initCondition.Condition.Condition == ConditionCodes.DatabaseCorrupted)
            {
                CorruptDbRecovery recoveryHelper = new CorruptDbRecovery(this);
                recoveryHelper.PromptUserForOptions(initCondition.Condition);
            }
            else
            {
                throw initCondition;
            }
        }

        private void InitializeInner()
        {
            // A null mutex means the instance lock was not acquired. The overlay disposes the
            // device once it is acknowledged, and no other initialization runs.
            if (ProgramMutex == null)
            {
                new MessageOverlayVM(GUIStrings.InstanceAlreadyRunning, this, () =>
                {
                    Log.Write(@"Failed to acquire mutex, shutting down");
                    Dispose();
                }).Launch();
                return;
            }

            LogInListenerManager = CreateLogInListenerMananager();

            // Created on every path past the mutex check, so Dispose can release it, but it is
            // only started on the normal startup path.
            mDriveDiagnosticsMonitor = new DriveDiagnosticsMonitor(this);
            // With an init error, neither setup nor hardware assignment happens here. What follows
            // depends entirely on HandleInitCondition.
            if (mInitializationError != null)
            {
                HandleInitCondition(mInitializationError);
            }
            else
            {
                var setupManager = GetNewDeviceSetupManager();
                if (setupManager.RequiresSetup())
                {
                    if (DeferInitErrorHandling)
                    {
                        Log.Write(Common.Log.Type.Warning, "Deferring new device setup required.");
                        InitializeDeviceLocationAndEventInfo();
                        AssignHardwareLayer();
                    }
                    else
                    {
                        Log.Write(Common.Log.Type.Warning, "New Device setup required.");
                        setupManager.StartSetupProcess();
                    }
                }
                else
                {
                    // Order of normal startup: the export directory is cleared first, and a failed
                    // delete throws and ends startup. Next the recovery file is checked. Then the
                    // device, location and heartbeat are set up before AssignHardwareLayer, so the
                    // hardware layer starts with the location already loaded.
                    ClearServiceJoinExportDirectory();
                    UpdateDeviceRecoveryInfo();
                    PostSerialNumberValidateInitLoad();
                    AssignHardwareLayer();
                    mDateChangeMonitor = CreateDateChangeMonitor();

                    // Tool monitors exist only when a subclass overrides CreateToolMonitors to
                    // return true.
                    if (CreateToolMonitors)
                    {
                        mMaintenanceMonitor = new MaintenanceMonitor(this);

                        mToolStatusMonitors = new List<AbstractToolStatusMonitor>()
                            {
                                new PastDueMonitor(this),
                                new StatusExpirationMonitor(this)
                            };
                    }

                    // The reboot monitor is created only for GUI types whose software controls the
                    // operating system.
                    if (GuiType.DoesGuiTypeSoftwareControlOS())
                    {
                        mScheduledRebootMonitor = new ScheduledRebootMonitor(this);
                    }

                    mDriveDiagnosticsMonitor.Start();
                    InitializeSubClass();
                }
            }
        }

        /// <summary>
        /// 60000 ms, which is one minute. It is both the heartbeat interval and the grace period
        /// added to the last heartbeat when dating an improper shutdown.
        /// </summary>
        private static readonly int PERIODIC_TIMER_REFRESH_MSECS = 60000;

        #region Public properties/methods that are platform independent

        private WcfLocation mDeviceLocation;
        private WcfEmployee mContactEmployee;

        /// <summary>
        /// Provides a way to read the current device info, set to null on a valid serial number validation
        /// </summary>
        public WcfDevice Device { get; protected set; }

        /// <summary>
        /// Location of the device (e.g. Service 1-135 Physical Storeroom A)
        /// </summary>
        public WcfLocation DeviceLocation
        {
            get { return mDeviceLocation; }
            set
            {
                // Notification is raised only when the new value differs by the != comparison.
                if (value != mDeviceLocation)
                {
                    mDeviceLocation = value;
                    OnPropertyChanged(@"DeviceLocation");
                }
            }
        }

        public WcfConfig DeviceConfig { get; protected set; }

        public WcfDeviceParameters DeviceParameters { get; protected set; }

        /// <summary>
        /// Auto-set to the device contact employee.  Null if none found
        /// </summary>
        public WcfEmployee ContactEmployee
        {
            get { return mContactEmployee; }
            // Unlike DeviceLocation, this setter raises a change notification on every assignment,
            // even when the same employee is set again.
            protected set
            {
                mContactEmployee = value;
                OnPropertyChanged(@"ContactEmployee");
            }
        }

        /// <summary>
        /// Holds either the array supplied at login or mLockedUserPermissions. The array is stored
        /// as it is, so the read-only view does not protect it from changes made through the
        /// original reference.
        /// </summary>
        public IReadOnlyList<bool> CurrentEmployeePermissionsAtDevice { get; private set; }

        /// <param name="language">null indicates use the current location's language</param>
        public void SetSelectedLanguage(Languages? language)
        {
            // For example, SetSelectedLanguage(null) selects mDefaultLanguage, which is taken from
            // the config at construction and refreshed by OnLocationUpdated.
            SelectedLanguage = language ?? mDefaultLanguage;
        }

        /// <summary>
        /// Update in-process location information to match the device-defined location, typically only used for callback
        /// handling.
        /// </summary>
        /// <param name="location"></param>
        public void UpdateCurrentLocation(WcfLocation location = null)
        {
            // default to the device location if nothing is passed in
            var locationToUse = location ?? DeviceLocation;
            // Compares by Id only, so a different object for the same location does not call
            // SetCurrentLocation. With no argument, the device location is used.
            if (locationToUse.Id != CurrentLocation.Id)
            {
                SetCurrentLocation(locationToUse);
            }
        }

        /// <summary>
        /// Exposes local machine file-based configuration.  This configuration is "in effect" only for hardware that
        /// runs local code where it would prefer to find local configuration from a file on disk.
        /// </summary>
        public DeviceConfigOverrideFileSettings ConfigOverrides { get; protected set; }

        /// <summary>
        /// Gets or sets the employee "logged in" at the device.  This is the employee responsible for "doing" any actions
        /// the device is doing.
        /// </summary>
        public WcfEmployee SessionEmployee
        {
            get { return mSessionEmployee; }
            protected set
            {
                // Logs the old and new id and name, then updates the ID card before raising the
                // notification.
                if (value != mSessionEmployee)
                {
                    Log.Write($"Session Employee changing from {mSessionEmployee?.Id}/{mSessionEmployee?.DisplayName} to {value?.Id}/{value?.DisplayName}");
                    mSessionEmployee = value;
                    SessionEmployeeIdCardVM?.ChangeSelection(value);
                    OnPropertyChanged(@"SessionEmployee");
                }
            }
        }

        public void CloseAllOverlays(OverlayFinishTypes finishType)
        {
            Overlay?.ClearAllOverlays(finishType);
        }

        public bool SupportsDbAccess { get; }

        /// <param name="permissions">In int profile_column representation, not device-specific profile numbering system.</param>
        public void SetLoggedInEmployee(WcfEmployee currentEmployee, bool[] permissions)
        {
            // The permissions are assigned before the employee changes. ForceExpire is then called
            // on the heartbeat timer, whose callback writes CurrentEmployee?.Id into the device
            // parameters.
            CurrentEmployeePermissionsAtDevice = permissions;
            SetCurrentEmployee(currentEmployee);
            mPeriodicTimer.ForceExpire();
        }

        public void SetLoggedOutEmployee()
        {
            // Restores the shared locked permission array and the locked placeholder employee. The
            // heartbeat timer is then forced the same way as at login.
            CurrentEmployeePermissionsAtDevice = mLockedUserPermissions;
            SetCurrentEmployee(EmployeeDefaults.EmployeeLocked);
            mPeriodicTimer.ForceExpire();
        }

        /// <summary>
        /// SessionEmployee is set before the SessionStarted log, because the log reads
        /// SessionEmployee.Id. EventInfo starts its session before the log is built, so the log
        /// carries the new session data. The login-complete event and the sound request are
        /// published last, after every property has been updated.
        /// </summary>
        public void StartSession(LogInCompleteData logInData)
        {
            this.SessionEmployee = logInData.Employee;
            EventInfo.StartSession(logInData.WorkLocationParentId, logInData.WorkLocation, logInData.LocationGeneric,
                                logInData.WorkOrder);
            this.WorkLocation = logInData.WorkLocation;
            this.LocationGeneric = logInData.LocationGeneric;
            SaveEventLogToDatabase(AccessLogBuilder.SessionStarted(
                                       EventInfo, SessionEmployee.Id, logInData.SpecialLogData));

            // Passes -1 when no work location was chosen, the same value EndSession uses to clear
            // the card.
            LocationIdCardVM?.ChangeSelection(WorkLocation?.Id ?? -1, LocationGeneric?.Id, logInData.WorkOrder);
            
            OnPropertyChanged(@"EventInfo");

            EventManager.GetEvent<Events.LogInCompleteEvent>().Publish(logInData);
            EventManager.GetEvent<Events.SoundRequestEvent>().Publish(
                new SoundInfo(SoundFiles.User, logInData.Employee.FirstName + @" " + logInData.Employee.LastName));
        }

        /// <summary>
        /// The SessionCompleted log and the last-access name both read SessionEmployee before it is
        /// reset to the locked placeholder near the end. The name is stored in memory even without
        /// database access. A diagnostics session keeps its overlays open and does not publish the
        /// logout event.
        /// </summary>
        public void EndSession(DateTime timeStamp, bool isDiagnosticsSession = false)
        {
            // Log session completion
            SaveEventLogToDatabase(AccessLogBuilder.SessionCompleted(EventInfo, SessionEmployee.Id, timeStamp));

            // Save the employee's name when they end their session so that we can see who was the last person who was in
            // this device.
            DeviceParameters.LastEmployeeAccessName = SessionEmployee.DisplayName;

            if (!isDiagnosticsSession)
                Overlay?.ClearAllOverlays(OverlayFinishTypes.HardCancel);

            // With database access, records a Session pending update with the session id and end
            // time, tagged with the device's inventory location, and saves the last-access name.
            if (SupportsDbAccess)
            {
                using (var connection = DalFactory.GetDbConnection(DbConnectionString))
                {
                    connection.Open();
                    PendingUpdateDb pendingDb = new PendingUpdateDb(connection);
                    pendingDb.UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.Session, EventInfo.SessionID.Value, timeStamp)
                    {
                        LocationId = Device.InventoryLocationId
                    });

                    var deviceParamDb = new DeviceParametersDb(connection);
                    deviceParamDb.UpdateSingleParameter(ParameterNamesDevice.LastEmployeeAccessName, 
                                                        SessionEmployee.DisplayName);
                }

                EventManager.GetEvent<Events.ServiceConnectionPulseEvent>().Publish(false);
            }

            // Ends the EventInfo session only after the pending update, which reads
            // EventInfo.SessionID.
            EventInfo.EndSession();

            this.SessionEmployee = EmployeeDefaults.EmployeeLocked;

            // no need to preserve any session info after an employee sign-out
            LocationIdCardVM?.ChangeSelection(-1, null, null);

            if (!isDiagnosticsSession)
                EventManager.GetEvent<Events.LogOutCompleteEvent>().Publish(new object());
            OnPropertyChanged(@"EventInfo");
        }

        /// <summary>
        /// Serial number, if known, for the device, otherwise returns the default system assigned identification
        /// </summary>
        public override string SystemIdentifier => Device?.SerialNumber ?? base.SystemIdentifier;

        #endregion

        #region Public properties/methods that are platform specific

        /// <summary>
        /// Direct access to the log in scan process
        /// </summary>
        public ILogInScanManager LogInListenerManager { get; private set; }

        /// <summary>
        /// Wraps up GUI pieces going down and then calls the OS to shutdown
        /// </summary>
        public virtual void Shutdown()
        {
            // Logs the shutdown, then runs the full Dispose teardown. Subclasses may override it
            // to add steps.
            Log.Write("Shutting down");
            Dispose();
        }

        /// <summary>
        /// Adds device parameters, effective config, overrides, the session employee and network
        /// diagnostics to the log rollover text. The null-conditional calls let it run before these
        /// members are set.
        /// </summary>
        protected override void AddLogRolloverDetails(StringBuilder logInfo)
        {
            base.AddLogRolloverDetails(logInfo);
            logInfo.AppendLine(DeviceParameters?.LogInfo());
            logInfo.AppendLine("effective config: " + DeviceConfig?.LogInfo());
            logInfo.AppendLine("config overrides: " + ConfigOverrides?.LogInfo());
            // Writes "(null)" for the id when no session employee is set.
            logInfo.AppendLine($@"SessionEmployee: {SessionEmployee?.Id.ToString() ?? @"(null)"}  {SessionEmployee?.DisplayName}");
            logInfo.AppendLine("Time status:" + System.Environment.NewLine + NetworkHelper.GetTimeInfoOutput());
            logInfo.AppendLine("Network status:" + System.Environment.NewLine + NetworkHelper.GetIpConfigOutput());
            logInfo.AppendLine("Wireless status:" + System.Environment.NewLine + NetworkHelper.GetWirelessConfigOutput(true));
            NetworkHelper.LogSystemInfo();
        }

        /// <summary>
        /// Unsaved changes are judged only by the overlay, and the result is false when there is no
        /// overlay.
        /// </summary>
        public virtual bool AreThereUnsavedChanges()
        {
            return Overlay?.IsChanged ?? false;
        }
        
        /// <summary>
        /// Subclasses override this to get the maintenance, past-due and status expiration monitors
        /// at startup.
        /// </summary>
        protected virtual bool CreateToolMonitors => false;

        /// <summary>
        /// Falls back to SinglePlay when no device config is set.
        /// </summary>
        protected override AudioAlertLevel SoundManagerNagLevel => DeviceConfig?.AudioAlertLevel ?? AudioAlertLevel.SinglePlay;

        #endregion

        #region Private and protected methods

        /// <summary>
        /// Heartbeat callback. It sets the in-memory shutdown flag to false, stores the current
        /// employee id and the time, then writes the same three values to the database. While the
        /// app runs, the stored flag therefore reads not-proper until Dispose writes true. Failures
        /// are only logged.
        /// </summary>
        private void OnUpdateHeartbeatTimerElapsed()
        {
            try
            {
                if (this.SupportsDbAccess)
                {
                    using (var connection = DalFactory.GetDbConnection(DbConnectionString))
                    {
                        connection.Open();
                        DeviceParameters.ProperShutdown = false;
                        DeviceParameters.LoggedInEmployeeId = CurrentEmployee?.Id;
                        DeviceParameters.HeartbeatTime = DateTime.UtcNow;
                        DeviceParametersDb db = new DeviceParametersDb(connection);
                        db.UpdateSingleParameter(ParameterNamesDevice.ProperShutdown, null, DeviceParameters.HeartbeatTime,
                                             DeviceParameters.LoggedInEmployeeId, null, DeviceParameters.ProperShutdown, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Reads the device parameters left by the previous run. These checks must come before the
        /// first heartbeat, which overwrites the flag and the time.
        /// </summary>
        private void CheckForProperShutdown()
        {
            ErrorHandlerFactory.Get(() => {
                 if (this.SupportsDbAccess)
                 {
                     // Check for an "unsafe" shutdown
                     var heartbeatTime = DeviceParameters.HeartbeatTime.AddMilliseconds(PERIODIC_TIMER_REFRESH_MSECS);
                     var eventTime = DateTime.UtcNow;
                     var eventTimeToUse = heartbeatTime > eventTime ? eventTime : heartbeatTime;
                     var employeeId = DeviceParameters.LoggedInEmployeeId;
                     // A stored employee id of -1 is logged as no employee.
                     if (employeeId == -1)
                         employeeId = null;

                     if (!DeviceParameters.ProperShutdown)
                     {
                         Log.Write(Log.Type.Warning, $@"Improper shutdown detected, last recorded time {DeviceParameters.HeartbeatTime:g}, eventTime {eventTimeToUse:g}, employeeId {employeeId?.ToString()}");
                         SaveEventLogToDatabase(PowerLogBuilder.FailedImproper(EventInfo, employeeId, eventTimeToUse));
                     }

                     // A separate check: the Locked parameter left by the previous run being false
                     // logs an unlocked-shutdown event with the same time and employee.
                     if (!DeviceParameters.Locked)
                     {
                         Log.Write(Log.Type.Warning, @"Device not properly locked at last shutdown detected.");
                         SaveEventLogToDatabase(PowerLogBuilder.ShutdownUnlocked(EventInfo, employeeId, eventTimeToUse));
                     }

                     // The timer exists only with database access. One heartbeat runs immediately,
                     // so the stored flag turns false at startup rather than a minute later, and
                     // then the timer starts.
                     mPeriodicTimer = new RepeatingTimer(OnUpdateHeartbeatTimerElapsed, PERIODIC_TIMER_REFRESH_MSECS);
                     OnUpdateHeartbeatTimerElapsed();
                     mPeriodicTimer.Start();
                 }
            }, ConditionLocations.gui9).Invoke();
        }        

        /// <summary>
        /// Reloads the contact employee only when the updated id matches it and database access is
        /// available.
        /// </summary>
        private void OnEmployeeUpdatedEvent(int employeeId)
        {
            if (employeeId == ContactEmployee?.Id && SupportsDbAccess)
            {
                using (var connection = DalFactory.GetDbConnection(DbConnectionString))
                {
                    connection.Open();
                    var db = new EmployeeDb(connection, false);
                    ContactEmployee = db.GetById(employeeId);
                }
            }
        }

        /// <summary>
        /// Reloads the applied config for the device's own location whatever location id was
        /// updated. A null result keeps the current config, or uses the default config tied to the
        /// device location when none exists yet.
        /// </summary>
        private void OnLocationUpdated(int updatedId)
        {
            WcfConfig updatedConfig;
            using (var connection = DalFactory.GetDbConnection(DbConnectionString))
            {
                connection.Open();
                WcfConfigGetter getter = new WcfConfigGetter(connection);
                updatedConfig = getter.GetAppliedConfigForLocationId(DeviceLocation.Id);
            }

            if (updatedConfig == null)
            {
                Log.Write(Log.Type.Warning, @"NULL device config returned.  Assuming a pending update hasn't made it down yet.");
                if (DeviceConfig != null)
                {
                    Log.Write(Log.Type.Warning, @"Retaining existing DeviceConfig values for now");
                }
                else
                {
                    Log.Write(Log.Type.Warning, @"DeviceConfig is null, using default for now");
                    updatedConfig = AbstractDeviceInitializer.GetDefaultDeviceConfig();
                    updatedConfig.LocationId = DeviceLocation.Id;
                }
            }

            if (updatedConfig != null)
            {
                // The default language always follows the new config. The selected language
                // changes only while no employee is logged in.
                mDefaultLanguage = updatedConfig.Language;
                if (!IsEmployeeLoggedIn)
                {
                    //don't change from spanish default to english if employee already logged in
                    SetSelectedLanguage(mDefaultLanguage);
                }

                DeviceConfig = updatedConfig;
            }

            // The location, contact and event info are reloaded only when the updated location is
            // the device's own location.
            if (updatedId == DeviceLocation?.Id)
            {
                InitializeDeviceLocationAndEventInfo();
            }
        }

        /// <summary>
        /// Replaces the service parameters in DeviceParameters with a fresh database read. The
        /// event payload is not used.
        /// </summary>
        private void OnServiceParametersUpdated(WcfServiceParameters obj)
        {
            using (var connection = DalFactory.GetDbConnection(DbConnectionString))
            {
                connection.Open();
                var paramsDb = new ServiceParametersDb(connection);
                DeviceParameters.ServiceParameters = paramsDb.GetServiceParameters();
            }
        }

        /// <summary>
        /// With no shutdown in progress, a cancel request is ignored, a software update request is
        /// suppressed while a debugger is attached, and any other request creates and runs a
        /// handler. With a shutdown in progress, the new request is first offered as a cancel. If
        /// the cancel succeeds, the request is handled again from the start, so a
        /// BatteryShutdownCancel cancels the shutdown and then returns at the first check. If the
        /// cancel is refused, the new request is dropped.
        /// </summary>
        protected void OnShutdownRequest(ShutdownRequestInfo requestInfo)
        {
            if (mCurrentShutdownHandler == null)
            {
                // Cancel requests are ignored when no shutdown is in process
                if (requestInfo.ShutdownMode == ShutdownTypes.BatteryShutdownCancel)
                {
                    return;
                }

                // suppress software update shutdown requests when debugging is in process
                if (requestInfo.ShutdownMode == ShutdownTypes.SoftwareUpdate && Debugger.IsAttached)
                {
                    new MessageOverlayVM("Software update shutdown suppressed due to debugging session", this)
                        .Launch();
                    return;
                }

                mCurrentShutdownHandler = GetShutdownHandler(requestInfo);
                mCurrentShutdownHandler.Shutdown();
            }
            else
            {
                if (mCurrentShutdownHandler.CancelShutdown(requestInfo))
                {
                    mCurrentShutdownHandler = null;
                    Log.Write($@"In process shutdown successfully cancelled");
                    OnShutdownRequest(requestInfo);
                }
                else
                {
                    Log.Write($@"In process shutdown could NOT be cancelled");
                }
            }
        }

        /// <summary>
        /// Rewrites the recovery file when it is missing or no longer matches the device
        /// parameters. Write failures are logged and not raised.
        /// </summary>
        protected void UpdateDeviceRecoveryInfo()
        {
            var savedInfo = DeviceRecoveryInfo.GetFromFile();
            if (savedInfo == null || !savedInfo.IsMatchToDeviceParameters(DeviceParameters) )
            {
                Log.Write(Log.Type.Warning, @"Device recovery file does not exist or does not match device parameters, updating");
                try
                {
                    new DeviceRecoveryInfo(DeviceParameters).WriteToFile();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            else
            {
                Log.Write($@"Verified device recovery info");
            }
        }

        /// <summary>
        /// Deletes every file under the service-join directory and its subdirectories, leaving the
        /// folders. The first failed delete logs the error and throws a LocalFileInvalid condition
        /// naming the file, so later files stay in place and normal startup stops.
        /// </summary>
        private void ClearServiceJoinExportDirectory()
        {
            var exportLocator = new FileTypesLocator(FileTypes.ServiceJoinFiles);
            var directory = exportLocator.Directory;
            if (Directory.Exists(directory))
            {
                var fileArray = Directory.GetFiles(directory, "*.*", SearchOption.AllDirectories);
                foreach (var fileName in fileArray)
                {
                    try
                    {
                        Log.Write(Log.Type.Warning, @"Removing file " + fileName);
                        File.Delete(fileName);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(Log.Type.Information,
                            $@"Failed during ServiceJoin cleanup of file {fileName}: {ex}");
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.LocalFileInvalid, ConditionLocations.gui11, fileName.ToString()));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Work Location, e.g. Service 1-135.  Null if no Work Location was chosen  Immutable change response is
        /// likely a view model to call IdCardVM.ChangeSelection(value) where IdCardVM is something that inherits very
        /// directly from AbstractIdCard, like IdentificationCardTypeToolLocationIdCardVM.  If done this way no further
        /// code changes are required in the view model.  (Most likely an ID card just stores the value and makes it
        /// accessible to any clients.  Having the id card subscribe to this event seems like too much work given all
        /// of the moving parts in our infrastructure)
        /// </summary>
        public WcfLocation WorkLocation
        {
            get { return mWorkLocation; }
            // Set only by StartSession in the code shown. EndSession clears the ID card selection
            // but does not assign this property.
            private set
            {
                if (mWorkLocation != value)
                {
                    mWorkLocation = value;
                    OnPropertyChanged(@"WorkLocation");
                }
            }
        }
        private WcfLocation mWorkLocation;

        /// <summary>
        /// Generic Location, e.g. Grinder 1.  Null if no Generic Location was chosen  Immutable change response is
        /// likely a view model to call IdCardVM.ChangeSelection(value) where IdCardVM is something that inherits very
        /// directly from AbstractIdCard, like IdentificationCardTypeToolLocationIdCardVM.  If done this way no further
        /// code changes are required in the view model.  (Most likely an ID card just stores the value and makes it
        /// accessible to any clients.  Having the id card subscribe to this event seems like too much work given all
        /// of the moving parts in our infrastructure)
        /// </summary>
        public WcfLocationGeneric LocationGeneric
        {
            get { return mLocationGeneric; }
            private set
            {
                if (mLocationGeneric != value)
                {
                    mLocationGeneric = value;
                    OnPropertyChanged(@"LocationGeneric");
                }
            }
        }
        private WcfLocationGeneric mLocationGeneric;

        /// <summary>
        /// Only non-null if UI requires it
        /// </summary>
        public IDeviceIdCard DeviceLocationIdCard { get; protected set; }

        /// <summary>
        /// The view model behind the currently logged in Employee's ID card.
        /// Only non-null if UI requires it
        /// </summary>
        public IAbstractIdCard<WcfEmployee> SessionEmployeeIdCardVM { get; protected set; }

        /// <summary>
        /// The view model behind the currently session's work location ID card.
        /// Only non-null if UI requires it
        /// </summary>
        public IWorkLocationIdCard LocationIdCardVM { get; protected set; }

        /// <summary>
        /// Set once in the constructor. When it is not null, InitializeInner goes to
        /// HandleInitCondition instead of checking for setup.
        /// </summary>
        public readonly ToolControlException mInitializationError;
        /// <summary>
        /// Not null while a shutdown is in progress. It is cleared by a successful cancel or by
        /// Dispose.
        /// </summary>
        private IShutdownHandler mCurrentShutdownHandler;
        private MaintenanceMonitor mMaintenanceMonitor;
        private List<AbstractToolStatusMonitor> mToolStatusMonitors;
        private ScheduledRebootMonitor mScheduledRebootMonitor;
        private DriveDiagnosticsMonitor mDriveDiagnosticsMonitor;
        /// <summary>
        /// Created in CheckForProperShutdown only when there is database access.
        /// </summary>
        private RepeatingTimer mPeriodicTimer;
        private AbstractDateChangeMonitor mDateChangeMonitor;

        /// <summary>
        /// The location and EventInfo are loaded first, because both the proper-shutdown check and
        /// the Started power log read EventInfo. Errors are handled under the gui8 location.
        /// </summary>
        public void PostSerialNumberValidateInitLoad()
        {
            ErrorHandlerFactory.Invoke(() => {
                InitializeDeviceLocationAndEventInfo();
                CheckForProperShutdown();

                SaveEventLogToDatabase(PowerLogBuilder.Started(EventInfo));
            }, ConditionLocations.gui8);
        }

        /// <summary>
        /// The default rejects a device with no serial number. Subclasses that allow one override
        /// this method.
        /// </summary>
        protected virtual void InitializeDeviceLocationAndEventInfoNoSerialNumber()
        {
            throw new NotSupportedException("Undefined serial number not supported");
        }


        /// <summary>
        /// Loads the device by serial number and sets both CurrentLocation and DeviceLocation to
        /// its inventory location. It looks up the admin ancestor as the parent, fills EventInfo
        /// and loads the contact employee. It then updates the equipment info and checks the MAC
        /// addresses.
        /// </summary>
        protected void InitializeDeviceLocationAndEventInfo()
        {
            if (DeviceParameters.SerialNumber == null)
            {
                InitializeDeviceLocationAndEventInfoNoSerialNumber();
                return;
            }

            using (var connection = DalFactory.GetDbConnection(DbConnectionString))
            {
                connection.Open();
                var deviceGetter = new WcfDeviceGetter(connection);
                var dbDevice = deviceGetter.GetByPrimaryKey(DeviceParameters.SerialNumber);
                Device = dbDevice;

                // Validation of the dbDevice has ensured that this location exists in the database.
                CurrentLocation = new WcfLocationGetter(connection).GetByPrimaryKey(dbDevice.InventoryLocationId);
                DeviceLocation = CurrentLocation;

                // Get parent location
                var locationDb = new LocationTreeDb(connection);
                var parentInfo = locationDb.GetAdminAncestorId(dbDevice.InventoryLocationId);

                // Update ID card if set/initialized elsewhere
                DeviceLocationIdCard?.ChangeSelectionId(CurrentLocation.Id);

                // Populate location info (not a device)
                if (EventInfo == null)
                {
                    EventInfo = new EventLogInfo
                    {
                        DeviceLocationId = DeviceLocation.Id,
                        DeviceParentLocationId = parentInfo,
                    };
                }
                else
                {
                    EventInfo.DeviceLocationId = DeviceLocation.Id;
                    EventInfo.DeviceParentLocationId = parentInfo;
                }

                // No contact id on the location clears any previously loaded contact employee.
                if (DeviceLocation?.ContactId != null)
                {
                    ContactEmployee = new EmployeeDb(connection, false).GetById(DeviceLocation.ContactId.Value);
                }
                else
                {
                    ContactEmployee = null;
                }
            }

            // Runs after the connection above is closed. It is given the connection string and the
            // processor and OS callbacks.
            DeviceDb.UpdateEquipmentInformation(DbConnectionString, Device,
                GetProcessorInfoForDeviceDb, GetOsInfoForDeviceDb);

            CheckMacAddressesForGen4Boxes();
        }

        /// <summary>
        /// Applies only to Gen4 hardware. Wired and wireless addresses are read separately, and a
        /// failure in one is logged while the other is kept.
        /// </summary>
        private void CheckMacAddressesForGen4Boxes()
        {
            // Get the MAC addresses for the device
            if (SerialNumberValidator.GetDeviceInfoFromSerialNumber(Device.SerialNumber).HardwareVersion == DeviceInfo.HardwareVersionTypes.Gen4)
            {
                List<string> macAddresses = new List<string>();
                List<WcfEventLog> logs = new List<WcfEventLog>();
                try
                {
                    foreach (var wiredMacAddress in NetworkHelper.GetGen4WiredMacConfigOutput())
                    {
                        macAddresses.Add(wiredMacAddress);
                        logs.Add(DeviceLogBuilder.WiredMacAddress(EventInfo, wiredMacAddress));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write($"Failed to get wired MAC address info: {ex}");
                }

                try
                {
                    foreach (var wirelessMacAddress in NetworkHelper.GetGen4WirelessMacConfigOutput())
                    {
                        macAddresses.Add(wirelessMacAddress);
                        logs.Add(DeviceLogBuilder.WirelessMacAddress(EventInfo, wirelessMacAddress));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write($"Failed to get wireless MAC address info: {ex}");
                }

                // Sorting makes the joined text independent of read order, so ["BB","AA"] and
                // ["AA","BB"] both become "AA,BB" and do not count as a change.
                macAddresses.Sort();
                var uniqueMacAddress = string.Join(",", macAddresses);

                // Compares the joined text ordinally with the stored value. Only on a difference
                // are the per-address logs saved and the database updated. The in-memory value is
                // updated last, after the database write.
                if (DeviceParameters.MacAddresses == null || !DeviceParameters.MacAddresses.Equals(uniqueMacAddress))
                {
                    // Save the log if the MAC addresses got updated
                    SaveEventLogsToDatabase(logs);

                    // Save the new info to the database
                    using (var connection = DalFactory.GetDbConnection(DbConnectionString))
                    {
                        connection.Open();
                        var parameterDb = new DeviceParametersDb(connection);
                        parameterDb.UpdateSingleParameter(ParameterNamesDevice.MacAddresses, uniqueMacAddress);

                        DeviceParameters.MacAddresses = uniqueMacAddress;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the logs through the GUI updater and returns the same list. Without database
        /// access it returns a new empty list and saves nothing.
        /// </summary>
        public List<WcfEventLog> SaveEventLogsToDatabase(List<WcfEventLog> logs)
        {
            if (SupportsDbAccess)
            {
                new EventLogGuiUpdater(logs).ManageUpdate(new LogInfo(DbConnectionString), EventManager, true);
                return logs;
            }
            else
            {
                return new List<WcfEventLog>(0);
            }

        }

        /// <summary>
        /// Saves a single log the same way. It returns the log, or null when there is no database
        /// access.
        /// </summary>
        public WcfEventLog SaveEventLogToDatabase(WcfEventLog log)
        {
            if (SupportsDbAccess)
            {
                new EventLogGuiUpdater(new List<WcfEventLog>() { log }).ManageUpdate(new LogInfo(DbConnectionString), EventManager, true);
                return log;
            }

            return null;
        }
    }
}
