/*
 * Mediator is the admin client's central display manager: it owns the service channels, the local
 * SQLite connection settings, the login and logout flow and the per-tab screen managers. The
 * constructor picks the database connection string from the preferences, subscribes to preference
 * and employee updates and builds the commands. Initialize checks the program mutex, adds a
 * keyboard listener and starts a background sync whose result reaches OnInitializeResult. A
 * successful result hooks channel close and fault handling, starts an inactivity monitor and
 * finishes the login. A failure instead offers retry, shutdown or service selection. Screen
 * managers are created lazily on first read and are disposed and cleared by ResetManagers on every
 * logout, so the next session starts with fresh ones.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.ServiceModel;
using System.Threading;
using System.Windows.Input;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations;
using ToolControlGUI.MasterTools;
using ToolControlGUI.MasterTools.Verifications;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    public class Mediator : AbstractDisplayManagerBase, IAdminInfo, IStreamingInfo
    {
        #region Fields
        /// <summary>
        /// Chosen once at construction and passed to MediatorInitializer on every sync, including
        /// the retries after a failure or a lost channel.
        /// </summary>
        private readonly AdminServiceConnectionInfo mServiceConnectionInfo;
        /// <summary>
        /// Copied from the same preferences flag that made GetDbConnectionString choose an
        /// in-memory or a file database, so the initializer sees a matching setting.
        /// </summary>
        private readonly bool mInMemoryDatabase;
        /// <summary>
        /// Each manager field below backs a lazily creating property. ResetManagers disposes and
        /// nulls it, so the first read after a logout builds a new instance bound to the new
        /// session.
        /// </summary>
        private WidgetManagerVM mWidgetManager;
        private LocationsManager mLocationsManager;
        private MasterToolsManager mMasterToolsManager;
        private ToolStatesVM mToolStatesManager;
        private EmployeesManager mEmployeesManager;
        private GroupsManager mGroupsManager;
        private EventHistoryVM mHistoryManager;
        private SettingsManager mSettingsManager;
        private ReportsManager mReportsManager;
        private VerificationsManager mVerificationsManager;
        /// <summary>
        /// The tab on screen. Its IsChanged flag blocks changing the location and logging out, so
        /// unsaved edits cannot be dropped that way.
        /// </summary>
        private IAdminTabItem mCurrentScreenManager;

        /// <summary>
        /// Holds the keyboard listener and any scanner interfaces from the init result. Dispose
        /// disposes and clears them all.
        /// </summary>
        private readonly List<IDisposable> mListenerList = new List<IDisposable>();
        /// <summary>
        /// Created only after a successful init, so it stays null after a failed one, and Dispose
        /// checks for that.
        /// </summary>
        private AdminSessionLogoutMonitor mAdminSessionLogoutMonitor;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Filled by AssignServiceInfo from the initializer's results.
        /// </summary>
        public WcfDbConnectionInfo DbConnectionInfo { get; private set; }
        public AdminServiceConnectionInfo SelectedServiceConnectionInfo { get => mServiceConnectionInfo; }

        public WidgetManagerVM WidgetManager
        {
            get
            {
                // The widget manager gets a DashboardWidgetFactory bound to this mediator. The
                // third constructor argument is passed as null.
                if (mWidgetManager == null) { mWidgetManager = new(this, new DashboardWidgetFactory(this), null); }
                return mWidgetManager;
            }
        }
        public LocationsManager LocationsManager
        {
            get
            {
                if (mLocationsManager == null) { mLocationsManager = new(this); }
                return mLocationsManager;
            }
        }
        public MasterToolsManager MasterToolsManager
        {
            get
            {
                if (mMasterToolsManager == null) { mMasterToolsManager = new(this, true); }
                return mMasterToolsManager;
            }
        }
        public ToolStatesVM ToolStatesManager
        {
            get
            {
                if (mToolStatesManager == null) { mToolStatesManager = new(this); }
                return mToolStatesManager;
            }
            // The setter raises OnPropertyChanged, so ResetManagers' null assignment is visible to
            // bindings. A reader that reads the property again then gets a newly built instance
            // from the getter.
            private set
            {
                mToolStatesManager = value;
                OnPropertyChanged();
            }
        }
        public EmployeesManager EmployeesManager
        {
            get
            {
                if (mEmployeesManager == null) { mEmployeesManager = new(this); }
                return mEmployeesManager;
            }
        }
        public GroupsManager GroupsManager
        {
            get
            {
                if (mGroupsManager == null) { mGroupsManager = new(this); }
                return mGroupsManager;
            }
        }
        public EventHistoryVM HistoryManager
        {
            get
            {
                if (mHistoryManager == null) { mHistoryManager = new(this); }
                return mHistoryManager;
            }
        }
        public SettingsManager SettingsManager
        {
            get
            {
                if (mSettingsManager == null) { mSettingsManager = new(this); }
                return mSettingsManager;
            }
        }
        public ReportsManager ReportsManager
        {
            get
            {
                if (mReportsManager == null) { mReportsManager = new(this); }
                return mReportsManager;
            }
        }
        public VerificationsManager VerificationsManager
        {
            get
            {
                if (mVerificationsManager == null) { mVerificationsManager = new(this); }
                return mVerificationsManager;
            }
        }

        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the old tab is deselected before the
        /// new one is selected, so at most one manager set through here has IsSelected true. Null
        /// is allowed and simply leaves none selected.
        /// </summary>
        public IAdminTabItem CurrentScreenManager
        {
            get
            {
                return mCurrentScreenManager;
            }
            set
            {
                if (mCurrentScreenManager != value)
                {
                    if (mCurrentScreenManager != null)
                    { mCurrentScreenManager.IsSelected = false; }

                    mCurrentScreenManager = value;

                    if (mCurrentScreenManager != null)
                    { mCurrentScreenManager.IsSelected = true; }
                }
            }
        }
        public ICommand UpdateCurrentLocationCommand { get; }
        public ICommand HotLinkCommand { get; }
        public ICommand LogoutCommand { get; }
        /// <summary>
        /// Yields null when the operations handler is not the framework type, since the cast uses
        /// "as" with "?.".
        /// </summary>
        public CustomizationManager CustomizationOptions { get => (mPlatformSpecificOperationsHandler as IDisplayManagerBaseOperationsFramework)?.CustomizationOptions; }
        #endregion Properties

        #region Init
        /// <summary>
        /// Without the mutex another instance is running, so the overlay's action shuts this one
        /// down. The early return skips both the keyboard listener and the sync.
        /// </summary>
        public void Initialize()
        {
            if (ProgramMutex == null)
            {
                Action retryMethod = () => { Shutdown("Failed to acquire mutex"); };

                new MessageOverlayVM(GUIStrings.AdminClientAnotherInstanceRunning, this, retryMethod, 0, false).Launch();
                return;
            }

            Log.Write("Init keyboard listener");
            // Added to mListenerList so that Dispose releases it along with the scanners.
            mListenerList.Add(new KeyboardListener(EventManager));

            SyncDbBackground(false);
        }

        /// <summary>
        /// The isReinitializing flag chooses the overlay text: "connection error: connecting" on a
        /// retry and "initializing" on the first run. The flag is also handed to
        /// MediatorInitializer, and its result comes back through OnInitializeResult.
        /// </summary>
        private void SyncDbBackground(bool isReinitializing)
        {
            new ProcessStatusOverlayVM(new MediatorInitializer(this, mServiceConnectionInfo, OnInitializeResult, isReinitializing, mInMemoryDatabase),
                isReinitializing ? GUIStrings.ServiceConnectionError + ": " + GUIStrings.Connecting : GUIStrings.Initializing, this).Launch();
        }

        /// <summary>
        /// Copies the channels and connection details into the base properties.
        /// OnInitializeResult's success branch subscribes on ServiceInterface, so this must have
        /// run before a success result arrives.
        /// </summary>
        public void AssignServiceInfo(AdminMediatorServiceResults results)
        {
            ServiceInterface = results.ServiceInterface;
            StreamInterface = results.StreamInterface;
            DbConnectionInfo = results.ConnectionInfo.DbInfo;
            ServiceInfo = results.ConnectionInfo.ServiceInfo;
        }

        private void OnInitializeResult(AdminMediatorServiceResults results)
        {
            // Scanners are kept even when init failed, so Dispose still releases them.
            if (results.ScannerInterfaces != null)
            { mListenerList.AddRange(results.ScannerInterfaces); }

            if (results.Result.Condition == ConditionCodes.Success)
            {
                // Both events go to one handler, which logs out and starts a resync. Closing and
                // faulting therefore recover the same way.
                ServiceInterface.Closed += OnChannelClosedOrFaulted;
                ServiceInterface.Faulted += OnChannelClosedOrFaulted;
                mAdminSessionLogoutMonitor = new AdminSessionLogoutMonitor(this);
                mAdminSessionLogoutMonitor.InactivityTimeoutEvent += OnInactivityTimeoutEvent;

                // Reuses the same path as a manual login. CompleteLogin looks up the employee by
                // this user name.
                CompleteLogin(results.UserNameToLogIn, results.Result);
            }
            else if (results.Result.Condition == ConditionCodes.UpdateAccepted)
            {
                // An accepted update ends the program instead of logging in.
                Shutdown("Software update");
            }
            else
            { GiveUserOptionsForLogonOrInitializeFailure(results.Result); }
        }

        /// <summary>
        /// Offers three choices with ids 0 to 2. Retry reruns the sync with isReinitializing true,
        /// Shutdown exits, and the third publishes WindowReinitializeRequestEvent so another
        /// service connection can be chosen.
        /// </summary>
        private void GiveUserOptionsForLogonOrInitializeFailure(ConditionInfo failureInfo)
        {
            var options = new List<ScreenObjectSelectorDisplay>
            {
                new ScreenObjectSelectorDisplay(new NameId(0, GUIStrings.Retry), (x) => SyncDbBackground(true), this),
                new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.Shutdown), (x) => Shutdown("Init/logon failure"), this),
                new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.SelectServiceConnection), (x) => EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo()), this)
            };

            new DialogMultiButtonVM(this, ExceptionHelper.DisplayStringForConditionInfo(failureInfo), options, false).Launch();

            return;
        }

        /// <summary>
        /// The handlers are detached first so the dead channel cannot call in again.
        /// ServiceInterface is nulled so LogoutExecute's AdminLogOut call, guarded by "?.", is
        /// skipped. LogoutExecute(false) avoids showing a login prompt before the resync has
        /// reconnected.
        /// </summary>
        private void OnChannelClosedOrFaulted(object sender, EventArgs e)
        {
            Log.Write("Detected closed/faulted channel");
            ServiceInterface.Closed -= OnChannelClosedOrFaulted;
            ServiceInterface.Faulted -= OnChannelClosedOrFaulted;
            ServiceInterface = null;
            LogoutExecute(false);

            //Try recovery
            SyncDbBackground(true);
        }
        #endregion Init

        #region Disposal
        /// <summary>
        /// ServiceInterface is unsubscribed only when it is an ICommunicationObject. Listener
        /// disposal and channel closing each sit in their own try, so an exception in one is logged
        /// and the other still runs before base.Dispose.
        /// </summary>
        public override void Dispose()
        {
            Log.Write("Disposing");

            if (ServiceInterface != null)
            {
                if (ServiceInterface is ICommunicationObject comm)
                {
                    comm.Closed -= OnChannelClosedOrFaulted;
                    comm.Faulted -= OnChannelClosedOrFaulted;
                }
            }

            EventManager.GetEvent<AdminPreferencesUpdateEvent>().Unsubscribe(OnAdminPreferencesUpdate);
            EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdate);
            if (mAdminSessionLogoutMonitor != null)
            {
                mAdminSessionLogoutMonitor.InactivityTimeoutEvent -= OnInactivityTimeoutEvent;
                mAdminSessionLogoutMonitor.Dispose();
                mAdminSessionLogoutMonitor = null;
            }

            try
            {
                foreach (var listener in mListenerList)
                { listener.Dispose(); }
                mListenerList.Clear();
            }
            catch (Exception e)
            { Log.Write(e); }

            try
            {
                ServiceInterface?.Close();
                StreamInterface?.Close();
            }
            catch (Exception e)
            { Log.Write(e); }

            base.Dispose();
        }

        /// <summary>
        /// Dispose is wrapped so that a failure during disposal still lets the log flush and the
        /// application shut down. The flush comes first, so the shutdown reason is written out.
        /// </summary>
        private void Shutdown(string reasonForLog)
        {
            Log.Write("Shutdown: " + reasonForLog);

            try { Dispose(); }
            catch (Exception e) { Log.Write(e); }

            Log.Flush();

            ThreadHelper.ShutdownApplication(false);
        }
        #endregion Disposal

        /// <summary>
        /// GetDbConnectionString is static because it runs inside the base constructor call, before
        /// any instance state exists. OnAdminPreferencesUpdate is called directly to apply the
        /// initial language and printers, and the subscription below handles later changes.
        /// </summary>
        public Mediator(AdminServiceConnectionInfo serviceConnectInfo, AdminPreferences preferences, Mutex mutex, ApplicationTypes applicationType) :
            base(applicationType, GuiTypes.AdminClient, GetDbConnectionString(preferences), mutex, new DisplayManagerBaseBuilderFramework(), new DisplayManagerBaseOperationsFramework(), false, false)
        {
            OnAdminPreferencesUpdate(preferences);
            SelectedLanguage = preferences.Language;
            mInMemoryDatabase = preferences.StoreDatabaseInMemory;

            EventManager.GetEvent<AdminPreferencesUpdateEvent>().Subscribe(OnAdminPreferencesUpdate);
            EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdate);

            mServiceConnectionInfo = serviceConnectInfo;
            // Points file type lookups at the selected service's computer name and port.
            FileTypesLocator.ConfigForAdminClient(serviceConnectInfo.ComputerName, serviceConnectInfo.Port, true);
            CurrentEmployeeIdCardVM = new EmployeeIdCardVM(this, null);

            // Each command gets its own condition location and handler type from
            // ErrorHandlerFactory, so failures are reported through an overlay. The hot link
            // command's failures go to a background overlay.
            UpdateCurrentLocationCommand = new AdvancedCommand(ErrorHandlerFactory, ConditionLocations.UpdateLocationCommand, HandlerType.DisplayOverlay, true)
            {
                ExecuteDelegate = (x) => ExecuteUpdateCurrentLocation(),
                CanExecuteDelegate = (x) => CanExecuteUpdateCurrentLocation()
            };
            HotLinkCommand = new AdvancedCommand(ErrorHandlerFactory, ConditionLocations.HotLinkCommand, HandlerType.DisplayOverlay_Background, true)
            {
                CanExecuteDelegate = (x) => HotLinkCanExecute(),
                ExecuteDelegate = HotLinkExecute
            };
            LogoutCommand = new AdvancedCommand(ErrorHandlerFactory, ConditionLocations.LogoutCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => LogoutCanExecute(),
                ExecuteDelegate = (x) => LogoutExecute(true)
            };
        }

        /// <summary>
        /// Unsaved changes are cleared first because IsChanged would otherwise make
        /// LogoutCanExecute return false. Overlays are hard-cancelled, and logout then runs only if
        /// an employee is logged in.
        /// </summary>
        private void OnInactivityTimeoutEvent()
        {
            EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DefaultBad, null, SoundInfo.PlayOptions.Once));

            if (mCurrentScreenManager?.IsChanged == true)
            { mCurrentScreenManager.ClearChanges(); }

            Overlay?.ClearAllOverlays(OverlayFinishTypes.HardCancel);

            if (LogoutCommand.CanExecute(null))
            { LogoutCommand.Execute(null); }
        }

        /// <summary>
        /// Replaces the printer list rather than merging it, so printers removed from the
        /// preferences disappear here too.
        /// </summary>
        private void OnAdminPreferencesUpdate(AdminPreferences preferences)
        {
            mDefaultLanguage = preferences.Language;
            Printers.Clear();
            Printers.AddRange(preferences.Printers);
        }

        /// <summary>
        /// Only an update for the logged-in employee matters. When no employee is set,
        /// CurrentEmployee?.Id is null and the comparison is false. If the getter finds no row,
        /// Email becomes null.
        /// </summary>
        private void OnEmployeeUpdate(int empId)
        {
            if (empId == CurrentEmployee?.Id)
            {
                using DbConnection dbConn = DalFactory.GetDbConnection(DbConnectionString);
                dbConn.Open();
                CurrentEmployee.Email = new WcfEmployeeGetter(dbConn).GetByPrimaryKey(empId)?.Email;
            }
        }

        /// <summary>
        /// Sets the engine to SQLite as a side effect before building the string. For example,
        /// StoreDatabaseInMemory true gives an in-memory database, and false gives a file database
        /// named "AdminClient".
        /// </summary>
        private static DbConnectionStringBuilder GetDbConnectionString(AdminPreferences preferences)
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;

            if (preferences.StoreDatabaseInMemory)
            { return DalFactory.CreateSqliteInMemoryDatabaseConnectionString(); }
            return DalFactory.CreateSqliteFileDatabaseConnectionString("AdminClient");
        }

        /// <summary>
        /// The completion callback is wrapped by ErrorHandlerFactory under LoginOverlayClosed, so
        /// an exception in it is handled rather than escaping the overlay.
        /// </summary>
        public void ShowLogIn(AuthenticationMode? mode, Action<string, ConditionInfo> logInCompleteCallback)
        {
            Log.Write("Prompting for user log in");
            new LoginOverlayVM(this, ErrorHandlerFactory.Get<string, ConditionInfo>((userName, result) => LogInCallback(userName, result, logInCompleteCallback), ConditionLocations.LoginOverlayClosed), null, false, mode).Launch();
        }

        /// <summary>
        /// There are three outcomes. A cancel clears the stream token and shuts down. A success
        /// verifies the token and license before calling back. Any other result calls back with a
        /// null user name, so the callback's failure path runs.
        /// </summary>
        private void LogInCallback(string userName, ConditionInfo result, Action<string, ConditionInfo> logInCompleteCallback)
        {
            if (result.Condition == ConditionCodes.ProcessCancelled)
            {
                StreamToken = null;
                Shutdown("Login cancelled");
            }
            else if (result.Condition == ConditionCodes.Success)
            {
                Log.Write("User " + userName + " authenticated; verifying stream token and license");
                Action CompleteRequest = () =>
                {
                    // The stream token is requested inside the PleaseWaitVM action. A license
                    // failure shuts the program down, and a pass calls back with the original user
                    // name and result.
                    StreamToken = ServiceInterface.StreamTokenRequest();
                    LicenseCheck.Check(this, ErrorHandlerFactory.Get(() => { logInCompleteCallback(userName, result); }, ConditionLocations.LicenseCheck), () => { Shutdown("license check"); });
                };

                new PleaseWaitVM(CompleteRequest, GUIStrings.Verifying + ": " + GUIStrings.License, this, ConditionLocations.LoginLicenseVerification, null, true, null).Launch();
            }
            else
            { logInCompleteCallback(null, result); }

            return;
        }
        
        /// <summary>
        /// The employee id is resolved from the user name, and the home location is loaded only if
        /// ProfileCheck passes. Otherwise a location picker for that employee id is shown. The
        /// return there stops CompleteLogIn from running until a location is picked. Any
        /// non-success result leads to the failure options dialog.
        /// </summary>
        private void CompleteLogin(string userName, ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                Log.Write("Logging in username " + userName);
                WcfEmployee newEmployee = null;
                WcfLocation newLocation = null;

                using (DbConnection dbConn = DalFactory.GetDbConnection(DbConnectionString))
                {
                    dbConn.Open();

                    EmployeeDb dbEmployee = new(dbConn, false);
                    int empId = dbEmployee.GetIdForUserName(userName);
                    newEmployee = dbEmployee.GetById(empId);

                    if (new LocationTreeDb(dbConn).ProfileCheck(empId, newEmployee.HomeLocationId))
                    { newLocation = new WcfLocationGetter(dbConn).GetByPrimaryKey(newEmployee.HomeLocationId); }
                }

                if (newLocation == null)
                {
                    new LocationTreePickerOverlayVM(this, GUIStrings.SelectCurrentLocation, null, ErrorHandlerFactory.Get((LocationTreeDisplay x) => OnLoginNewLocationPicked(x, newEmployee), ConditionLocations.CurrentLocationSelectionResult), newEmployee.Id).Launch();
                    return;
                }

                CompleteLogIn(newEmployee, newLocation);
            }
            else
            { GiveUserOptionsForLogonOrInitializeFailure(result); }
        }

        /// <summary>
        /// Shared ending of both login paths: the direct home location path and the one after the
        /// picker.
        /// </summary>
        private void CompleteLogIn(WcfEmployee newEmployee, WcfLocation newLocation)
        {
            SetCurrentLocation(newLocation);
            SetCurrentEmployee(newEmployee);
        }

        /// <summary>
        /// A null selection means the picker produced no location, so the session is logged out and
        /// the login prompt is shown again.
        /// </summary>
        private void OnLoginNewLocationPicked(LocationTreeDisplay selectedLocation, WcfEmployee newEmployee)
        {
            using DbConnection dbConn = DalFactory.GetDbConnection(DbConnectionString);
            dbConn.Open();

            if (selectedLocation == null)
            {
                LogoutExecute(true);
                return;
            }

            WcfLocation newLocation = new WcfLocationGetter(dbConn).GetByPrimaryKey(selectedLocation.Id);
            CompleteLogIn(newEmployee, newLocation);
        }

        #region Specific MVVM Command Functions
        private void ExecuteUpdateCurrentLocation()
        {
            new LocationTreePickerOverlayVM(this, GUIStrings.SelectCurrentLocation, null,
                ErrorHandlerFactory.Get<LocationTreeDisplay>(OnNewLocationPicked, ConditionLocations.CurrentLocationSelectionResult)).Launch();
        }

        /// <summary>
        /// With no tab shown the change is allowed.
        /// </summary>
        private bool CanExecuteUpdateCurrentLocation()
        {
            return CurrentScreenManager == null ? true : !CurrentScreenManager.IsChanged;// Not allowed while in edit mode
        }

        private bool HotLinkCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Data of any other type is ignored. When both operations are present, the mass edit runs
        /// first and the navigation event is published after it.
        /// </summary>
        private void HotLinkExecute(object data)
        {
            if (data is HotLinkCommandData d)
            {
                if (d.EditOperation != null)
                {
                    ILaunchAndExecute GUI = MassToolEditFactory.GetHotLinkMassToolEditUpdater(d.EditOperation, this);
                    GUI.Launch();
                    GUI.Execute();
                }
                if (d.NavigationOperation != null)
                {
                    EventManager.GetEvent<HotLinkRequestEvent>().Publish(d.NavigationOperation);
                }
            }
        }

        private bool LogoutCanExecute()
        {
            if (!IsEmployeeLoggedIn || (CurrentScreenManager != null && CurrentScreenManager.IsChanged))
            { return false; }
            return true;
        }

        /// <summary>
        /// Overlays are cleared and the managers disposed before the locked employee and location
        /// are set. The service logout goes through TryServiceOp_Exception, and "?." skips it when
        /// the channel was already dropped.
        /// </summary>
        private void LogoutExecute(bool showLoginAfter)
        {
            Overlay?.ClearAllOverlays(OverlayFinishTypes.HardCancel);
            ResetManagers();
            SetCurrentEmployee(EmployeeDefaults.EmployeeLocked);
            SetCurrentLocation(EmployeeDefaults.LocationLocked);

            ServiceWrapper.TryServiceOp_Exception(ConditionLocations.AdminClientLogOutCommand, () => { ServiceInterface?.AdminLogOut(); }, false, false);

            if (showLoginAfter)
            {
                AuthenticationMode mode;
                using (DbConnection dbConn = DalFactory.GetDbConnection(DbConnectionString))
                {
                    dbConn.Open();
                    Database.Update.ServiceParametersDb serviceParamsDb = new(dbConn);
                    // Under CurrentWindowsUser the Windows account is the identity, so a logout
                    // closes the program instead of asking for a login again.
                    mode = serviceParamsDb.GetAuthenticationParams().Mode;
                }

                // The else branch passes CompleteLogin, so a login after logout follows the same
                // path as the one after init.
                if (mode == AuthenticationMode.CurrentWindowsUser)
                { Shutdown("Current Windows User Logout"); }
                else
                { ShowLogIn(mode, CompleteLogin); }
            }
        }

        /// <summary>
        /// A null selection leaves the current location unchanged. The using block still disposes
        /// the opened connection on that early return.
        /// </summary>
        private void OnNewLocationPicked(LocationTreeDisplay obj)
        {
            WcfLocation newLocation;
            using (DbConnection dbConn = DalFactory.GetDbConnection(DbConnectionString))
            {
                dbConn.Open();
                
                if (obj == null)
                { return; }

                newLocation = new WcfLocationGetter(dbConn).GetByPrimaryKey(obj.Id);
            }
            SetCurrentLocation(newLocation);
        }
        #endregion Specific Commands


        /// <summary>
        /// Each manager is disposed and then nulled so the lazy getters rebuild it. ToolStates is
        /// cleared through its property so the change notification is raised.
        /// </summary>
        private void ResetManagers()
        {
            if (mLocationsManager != null)
            {
                mLocationsManager.Dispose();
                mLocationsManager = null;
            }
            if (mMasterToolsManager != null)
            {
                mMasterToolsManager.Dispose();
                mMasterToolsManager = null;
            }
            if (mToolStatesManager != null)
            {
                mToolStatesManager.Dispose();
                ToolStatesManager = null;
            }
            if (mEmployeesManager != null)
            {
                mEmployeesManager.Dispose();
                mEmployeesManager = null;
            }
            if (mGroupsManager != null)
            {
                mGroupsManager.Dispose();
                mGroupsManager = null;
            }
            if (mHistoryManager != null)
            {
                mHistoryManager.Dispose();
                mHistoryManager = null;
            }
            if (mSettingsManager != null)
            {
                mSettingsManager.Dispose();
                mSettingsManager = null;
            }
            if (mVerificationsManager != null)
            {
                mVerificationsManager.Dispose();
                mVerificationsManager = null;
            }
            if (mWidgetManager != null)
            {
                mWidgetManager.Dispose();
                mWidgetManager = null;
            }
            if (mReportsManager != null)
            {
                mReportsManager.Dispose();
                mReportsManager = null;
            }
        }

        /// <summary>
        /// Appends the application type after the base details in each log rollover header.
        /// </summary>
        protected override void AddLogRolloverDetails(System.Text.StringBuilder logInfo)
        {
            base.AddLogRolloverDetails(logInfo);
            logInfo.AppendLine($"{nameof(ApplicationType)}: {ApplicationType}");
        }
    }
}
