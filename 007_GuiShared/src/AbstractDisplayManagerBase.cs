/*
 * Holds the shared state of a GUI application (services, signed-in employee, location, language,
 * overlay, sound and printers) and publishes changes through an event aggregator supplied by a
 * platform builder. The constructor builds the factories and helpers through
 * IDisplayManagerBaseBuilder and hands itself to IDisplayManagerBaseOperations, which gets
 * callbacks for employee changes, culture and resources. SetCurrentEmployee is the path for
 * signing in and out: it updates language, ID card, event-log info and sound nagging before
 * publishing CurrentEmployeeUpdatedEvent. A timer renews the stream token from the service, and
 * each log rollover writes a summary of this state. Dispose tears the helpers down and drops the
 * rollover subscription.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading;
using Common;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Printers;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public abstract class AbstractDisplayManagerBase : NotifyPropertyChangedBase, IDisplayManagerBase, IStreamingInfo
    {
        public IEventAggregator EventManager { get; }
        public IErrorHandlerFactory ErrorHandlerFactory { get; }
        public ICommandFactory CommandFactory { get; }
        public IObservableCollectionFactory ObservableCollectionFactory { get; }

        public virtual IAdminClientService ServiceInterface { get; protected set; }
        public virtual IFileStreamService StreamInterface { get; protected set; }

        private string mStreamToken;

        /// <summary>
        /// Setting any value stops the renewal timer, and a non-null token starts it again. Each
        /// new token therefore gets a full renewal interval, while null leaves the timer stopped.
        /// </summary>
        public string StreamToken
        {
            get
            {
                return mStreamToken;
            }
            set
            {
                mStreamToken = value;
                mStreamTokenRenewalTimer?.Stop();

                if (value != null)
                {
                    mStreamTokenRenewalTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Timer callback: asks the service for a new token and assigns it through StreamToken,
        /// which restarts the timer. Nothing happens without a service interface, and a failed
        /// request is only logged, leaving the old token in place.
        /// </summary>
        private void OnStreamTokenTimerExpired()
        {
            try
            {
                if (ServiceInterface != null)
                {
                    Common.Log.Write("Renewing stream token");
                    ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                    {
                        StreamToken = ServiceInterface.StreamTokenRequest();
                    });
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
            }
        }

        public DbConnectionStringBuilder DbConnectionString { get; }

        private WcfEmployee mCurrentEmployee = EmployeeDefaults.EmployeeLocked;

        public WcfEmployee CurrentEmployee
        {
            get => mCurrentEmployee;
            // Private so that changes go through SetCurrentEmployee. The platform handler is told
            // before the property-changed notifications for CurrentEmployee and IsEmployeeLoggedIn
            // go out.
            private set
            {
                if (value != mCurrentEmployee)
                {
                    mCurrentEmployee = value;
                    mPlatformSpecificOperationsHandler.OnCurrentEmployeeChanging(mCurrentEmployee);
                    OnPropertyChanged(nameof(CurrentEmployee));
                    OnPropertyChanged(nameof(IsEmployeeLoggedIn));
                }
            }
        }

        private WcfLocation mCurrentLocation;

        public WcfLocation CurrentLocation
        {
            get => mCurrentLocation;
            set
            {
                if (value != mCurrentLocation)
                {
                    mCurrentLocation = value;
                    OnPropertyChanged(nameof(CurrentLocation));
                }
            }
        }

        public virtual WcfServiceInfo ServiceInfo { get; protected set; }

        private Languages mSelectedLanguage;

        public Languages SelectedLanguage
        {
            get => mSelectedLanguage;
            // Only a real change logs, sets the OS culture through the platform handler and
            // publishes CultureChangedEvent with the new language.
            protected set
            {
                if (mSelectedLanguage != value)
                {
                    mSelectedLanguage = value;

                    Common.Log.Write($"Changing selected language to {value}");
                    mPlatformSpecificOperationsHandler.SetUiCultureOsSpecific(mSelectedLanguage);

                    EventManager.GetEvent<Events.CultureChangedEvent>().Publish(value);
                }
            }
        }

        public GuiTypes GuiType { get; }
        public ApplicationTypes ApplicationType { get; }

        /// <summary>
        /// False for null and for the locked placeholder, which is the field's starting value.
        /// </summary>
        public bool IsEmployeeLoggedIn => CurrentEmployee != null && CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id;
        public virtual string SystemIdentifier => GuiType.ToString();

        /// <summary>
        /// Language used when SetCurrentEmployee receives a null employee.
        /// </summary>
        protected Languages mDefaultLanguage;

        public UserDefinedFieldCacheManager UserDefinedFieldCache { get; protected set; }

        public ServiceOperationWrapper ServiceWrapper { get; }
        public OverlayManager Overlay { get; private set; }

        /// <summary>
        /// Relies on Overlay, which the constructor creates only in stand-alone mode or outside
        /// test mode.
        /// </summary>
        public bool IsOverlayShowing(AbstractOverlayBaseVM ignoredOverlay = null)
        {
            return Overlay.IsOverlayShowing(ignoredOverlay);
        }

        public IAbstractIdCard<WcfEmployee> CurrentEmployeeIdCardVM { get; protected set; }

        public virtual IEmbeddedDisplayManager EmbeddedDisplay { get; protected set; }

        public virtual bool CanDisplayQrCodes => true;

        private ISoundManager mSoundManager;

        public Mutex ProgramMutex { get; }
        public ISoundManager SoundManager => mSoundManager;
        protected virtual AudioAlertLevel SoundManagerNagLevel { get; }


        private readonly DateTime mStartUpTime;
        protected IDisplayManagerBaseOperations mPlatformSpecificOperationsHandler;
        public virtual List<PrinterConfig> Printers { get; } = new List<PrinterConfig>();

        public EventLogInfo EventInfo { get; protected set; } = new EventLogInfo();

        private RepeatingTimer mStreamTokenRenewalTimer;

        /// <summary>
        /// DbConnectionString MUST be null if enableTestMode is false.
        /// </summary>
        protected AbstractDisplayManagerBase(ApplicationTypes applicationType, GuiTypes guiType, DbConnectionStringBuilder dbConnectionString, Mutex mutex, IDisplayManagerBaseBuilder platformSpecificBuilder, IDisplayManagerBaseOperations platformSpecificOperationsHandler, bool enableTestMode = false, bool enableStandAloneMode = false)
        {
            // Order matters here: the error handler factory receives this object, the command
            // factory needs the error handler factory, and the platform handler is attached last,
            // once the members it may use exist.
            ProgramMutex = mutex;
            ApplicationType = applicationType;
            GuiType = guiType;
            DbConnectionString = dbConnectionString;
            mStartUpTime = DateTime.Now;

            mPlatformSpecificOperationsHandler = platformSpecificOperationsHandler;

            EventManager = platformSpecificBuilder.CreateEventAggregator();
            ErrorHandlerFactory = platformSpecificBuilder.CreateErrorHandlerFactory(this);
            CommandFactory = platformSpecificBuilder.CreateCommandFactory(ErrorHandlerFactory);
            ObservableCollectionFactory = platformSpecificBuilder.CreateObservableCollectionFactory();
            platformSpecificBuilder.SetupNotifyPropertyChangedBase();

            var testModeNoDb = enableTestMode && dbConnectionString == null;
            // The cache's flag is true whenever there is no connection string or the GUI type has
            // no device database.
            UserDefinedFieldCache = new UserDefinedFieldCacheManager(this, testModeNoDb || dbConnectionString == null || !guiType.HasDeviceDb());

            // Works out to 52 minutes: Min(120, 60) is 60, minus 8. The timer does not run until a
            // token is set.
            var renewalMinutes = Math.Min(120, 60) - 8;
            mStreamTokenRenewalTimer = new RepeatingTimer(OnStreamTokenTimerExpired, WcfGeneral.MillisecondsPerMinute * renewalMinutes);

            ServiceWrapper = platformSpecificBuilder.CreateServiceOperationWrapper(this);

            // Test mode without stand-alone mode leaves Overlay null.
            if (enableStandAloneMode || !enableTestMode)
            {
                Overlay = new OverlayManager(this, GuiType);
            }

            mSoundManager = platformSpecificBuilder.CreateSoundManager(this);

            mPlatformSpecificOperationsHandler.Attach(this, enableTestMode);

            // Removed again in Dispose, so the static log event stops calling into a disposed
            // manager.
            Common.Log.LogRolloverEvent += OnLogRollover;

        }

        /// <summary>
        /// Each owned helper is disposed and nulled, so a second call skips it. The log is flushed
        /// last, after all the helpers are gone.
        /// </summary>
        public virtual void Dispose()
        {
            if (mPlatformSpecificOperationsHandler != null)
            {
                mPlatformSpecificOperationsHandler.Dispose();
                mPlatformSpecificOperationsHandler = null;
            }

            if (mStreamTokenRenewalTimer != null)
            {
                mStreamTokenRenewalTimer.Dispose();
                mStreamTokenRenewalTimer = null;
            }

            UserDefinedFieldCache?.Dispose();
            UserDefinedFieldCache = null;

            if (Overlay != null)
            {
                Overlay.Dispose();
                Overlay = null;
            }

            if (mSoundManager != null)
            {
                mSoundManager.Dispose();
                mSoundManager = null;
            }

            if (CurrentEmployeeIdCardVM != null)
            {
                CurrentEmployeeIdCardVM.Dispose();
                CurrentEmployeeIdCardVM = null;
            }

            if (EmbeddedDisplay != null)
            {
                EmbeddedDisplay.Dispose();
                EmbeddedDisplay = null;
            }

            Common.Log.LogRolloverEvent -= OnLogRollover;

            Common.Log.Flush();
        }

        public void SetCurrentEmployee(WcfEmployee currentEmployee)
        {
            Log.Write($"Current Employee changing from {CurrentEmployee?.Id}/{CurrentEmployee?.DisplayName} to {currentEmployee?.Id}/{currentEmployee?.DisplayName}");

            CurrentEmployee = currentEmployee;

            // Falls back to mDefaultLanguage when the employee is null.
            SelectedLanguage = currentEmployee?.Language ?? mDefaultLanguage;

            // A failure in the ID card is logged and does not stop the rest of the update.
            try
            {
                CurrentEmployeeIdCardVM?.ChangeSelection(currentEmployee);
            }
            catch (Exception exc)
            {
                Common.Log.Write(exc);
            }

            // Event-log info records no employee id while locked or logged out.
            if ((currentEmployee?.Id ?? EmployeeDefaults.EmployeeLocked.Id) == EmployeeDefaults.EmployeeLocked.Id)
            {
                EventInfo.CurrentEmployeeId = null;
            }
            else
            {
                EventInfo.CurrentEmployeeId = currentEmployee.Id;
            }

            // A null currentEmployee is treated as locked here, as in the lines above.
            if ((currentEmployee?.Id ?? EmployeeDefaults.EmployeeLocked.Id) == EmployeeDefaults.EmployeeLocked.Id)
            {
                // While locked the sound nags only at Continuous; when signed in it nags at any
                // level but SinglePlay.
                mSoundManager?.ChangeNagSetting(SoundManagerNagLevel == AudioAlertLevel.Continuous);
            }
            else
            {
                mSoundManager?.ChangeNagSetting(SoundManagerNagLevel != AudioAlertLevel.SinglePlay);
            }

            // Lets the platform load per-employee options after language and sound are already
            // set.
            mPlatformSpecificOperationsHandler.LoadCurrentEmployeeCustomizationOptions();

            // Published last, so subscribers such as the logout monitor see the employee with all
            // the above already applied.
            EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Publish(currentEmployee);
        }

        /// <summary>
        /// Publishes even when the location is unchanged, although the property-changed
        /// notification fires only on a real change.
        /// </summary>
        public virtual void SetCurrentLocation(WcfLocation location)
        {
            CurrentLocation = location;
            EventManager.GetEvent<Events.CurrentLocationUpdatedEvent>().Publish(CurrentLocation);
        }

        private void OnLogRollover()
        {
            // Get wraps the body with error handling at LocationL220 and returns a delegate, which
            // the trailing () runs at once.
            ErrorHandlerFactory.Get(()  =>
            {
                var logInfo = new StringBuilder();
                AddLogRolloverDetails(logInfo);
                Log.Write(logInfo.ToString());
            }, ConditionLocations.LocationL220)();
        }

        /// <summary>
        /// Subclasses can override this to append more lines to the rollover summary.
        /// </summary>
        protected virtual void AddLogRolloverDetails(StringBuilder logInfo)
        {
            logInfo.AppendLine(LogExtensions.CommonIdInfoString);
            logInfo.AppendLine($"{nameof(mStartUpTime)} (local): {mStartUpTime}");
            logInfo.AppendLine($"CurrentEmployee: {CurrentEmployee?.Id ?? (long?)null}  {CurrentEmployee?.DisplayName}");
            logInfo.AppendLine(EventInfo?.LogInfo());

            if (FileTypesLocator.ProgramDataFolderOverride != null)
            {
                logInfo.AppendLine($"Program data folder override is {FileTypesLocator.ProgramDataFolderOverride}");
            }

            logInfo.AppendLine(LogExtensions.CultureInfoString);
            logInfo.AppendLine(LogExtensions.OsVersionInfo);
        }

        /// <summary>
        /// Resources come from the platform handler, so this must not be called after Dispose has
        /// nulled the handler.
        /// </summary>
        public object GetResource(string resourceName)
        {
            return mPlatformSpecificOperationsHandler.GetResource(resourceName);
        }
    }
}
