/*
 * Runs the tool crib's administration screen. It creates one view model per admin area the first
 * time that area is read, tracks which admin tab is active, and keeps LocalModeEnabled set from a
 * location-tree check between the device location and the current location. The constructor
 * subscribes to location updates, computes that flag once and then runs an admin login check, and
 * a failed check calls Exit. Exit disposes whichever managers were created, unsubscribes, passes
 * null to Info.UpdateCurrentLocation and then invokes the owner's exit callback. The
 * update-location command opens a location picker, loads the chosen location from the database and
 * passes it to Info.UpdateCurrentLocation.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using Database.Update;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.Locations;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Reports;
using ToolControlGUI.Reports.ReportDisplay;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    public class AdminModeManager : NotifyPropertyChangedBase, IToolCribScreenManager
    {
        /// <summary>
        /// Backing value for IsSelected, which is also pushed to the active admin tab.
        /// </summary>
        private bool mIsSelected;
        private bool mLocalModeEnabled;

        /// <summary>
        /// The admin tab currently in use; it is given this manager's selection state whenever it
        /// is assigned.
        /// </summary>
        private ToolControlGUI.AdminClient.IAdminTabItem mCurrentScreenManager;
        private MasterToolsManager mMasterToolsManager;
        private ToolStatesVM mToolStatesManager;
        private LocationsManager mLocationsManager;
        private EmployeesManager mEmployeesManager;
        private GroupsManager mGroupsManager;
        private EventHistoryVM mHistoryManager;
        private ReportsManager mReportsManager;

        public IDeviceInfo Info { get; }
        /// <summary>
        /// The setter passes the value on to the active tab, so the tab and this manager keep the
        /// same selection state.
        /// </summary>
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                if (mCurrentScreenManager != null)
                    mCurrentScreenManager.IsSelected = value;
            }
        }
        public System.Windows.Input.ICommand UpdateCurrentLocationCommand { get; }

        /// <summary>
        /// Invoked as the last step of Exit; it may be null, because Exit calls it with a null
        /// check.
        /// </summary>
        public System.Action mExitCallback;

        public TabItem SelectedTabItem { get; set; }
        public string Instructions => GUIStrings.AdministrationMode;
        /// <summary>
        /// Change notification is raised only on a real change, so recomputing the same value on
        /// repeated location updates notifies nobody.
        /// </summary>
        public bool LocalModeEnabled
        {
            get => mLocalModeEnabled;
            set
            {
                if (value == mLocalModeEnabled)
                    return;
                mLocalModeEnabled = value;
                OnPropertyChanged(nameof(LocalModeEnabled));
            }
        }

        /// <summary>
        /// The outgoing tab is deselected before the swap and the incoming tab takes on IsSelected,
        /// so a tab that was switched away from is never left marked as selected.
        /// </summary>
        public ToolControlGUI.AdminClient.IAdminTabItem CurrentScreenManager
        {
            get => mCurrentScreenManager;
            set
            {
                if (mCurrentScreenManager == value)
                    return;

                if (mCurrentScreenManager != null)
                    mCurrentScreenManager.IsSelected = false;

                mCurrentScreenManager = value;
                if (mCurrentScreenManager != null)
                    mCurrentScreenManager.IsSelected = IsSelected;
            }
        }

        #region Managers

        /// <summary>
        /// Each getter in this region builds its manager on first read and caches it in the backing
        /// field. Exit disposes these managers and nulls the fields, so a read after Exit builds a
        /// new instance. Only this manager gets the extra true argument.
        /// </summary>
        public MasterToolsManager MasterToolsManager
        {
            get
            {
                if (mMasterToolsManager == null)
                    mMasterToolsManager = new MasterToolsManager(Info, true);
                return mMasterToolsManager;
            }
        }

        public ToolStatesVM ToolStatesManager
        {
            get
            {
                if (mToolStatesManager == null)
                    mToolStatesManager = new ToolStatesVM(Info);
                return mToolStatesManager;
            }
            // Only this property has a setter that raises change notification; the lazy creation
            // in the getter does not raise it.
            private set
            {
                mToolStatesManager = value;
                OnPropertyChanged(nameof(ToolStatesManager));
            }
        }

        public LocationsManager LocationsManager
        {
            get
            {
                if (mLocationsManager == null)
                    mLocationsManager = new LocationsManager(Info);
                return mLocationsManager;
            }
        }

        public EmployeesManager EmployeesManager
        {
            get
            {
                if (mEmployeesManager == null)
                    mEmployeesManager = new EmployeesManager(Info);
                return mEmployeesManager;
            }
        }

        public GroupsManager GroupsManager
        {
            get
            {
                if (mGroupsManager == null)
                    mGroupsManager = new GroupsManager(Info);
                return mGroupsManager;
            }
        }

        public EventHistoryVM HistoryManager
        {
            get
            {
                if (mHistoryManager == null)
                    mHistoryManager = new EventHistoryVM(Info);
                return mHistoryManager;
            }
        }

        public ReportsManager ReportsManager
        {
            get
            {
                if (mReportsManager == null)
                    mReportsManager = new ReportsManager(Info);
                return mReportsManager;
            }
        }

        #endregion Managers

        /// <summary>
        /// The steps run in a set order. The command is built, the subscription is made, and the
        /// flag is computed once by calling the handler with null. LogInCheck comes last, because a
        /// failed login calls Exit, which undoes the subscription made above.
        /// </summary>
        public AdminModeManager(IDeviceInfo info, Action exitCallback)
        {
            Info = info;

            mExitCallback = exitCallback;

            // CanExecute is false while the active tab reports IsChanged, so the location cannot
            // be switched during an unsaved edit.
            UpdateCurrentLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminModeManagerExecuteUpdateCurrentLocation)
            {
                ExecuteDelegate = x =>
                {
                    ExecuteUpdateCurrentLocation();
                },
                CanExecuteDelegate = x =>
                {
                    return CanExecuteUpdateCurrentLocation();
                }
            };

            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdated, ThreadOption.BackgroundThread, true);
            // Null is enough here, because the handler ignores its argument and reads
            // Info.DeviceLocation and Info.CurrentLocation.
            OnCurrentLocationUpdated(null);

            LogInCheck();
        }

        /// <summary>
        /// Only managers that were actually created are disposed, and each field is nulled
        /// afterwards, so a second Exit skips them. The unsubscribe happens before
        /// UpdateCurrentLocation(null), so any CurrentLocationUpdatedEvent raised after that point
        /// no longer reaches OnCurrentLocationUpdated.
        /// </summary>
        public void Exit()
        {
            if (mMasterToolsManager != null)
            {
                mMasterToolsManager.Dispose();
                mMasterToolsManager = null;
            }
            if (mToolStatesManager != null)
            {
                mToolStatesManager.Dispose();
                mToolStatesManager = null;
            }

            if (mEmployeesManager != null)
            {
                mEmployeesManager.Dispose();
                mEmployeesManager = null;
            }

            if (mLocationsManager != null)
            {
                mLocationsManager.Dispose();
                mLocationsManager = null;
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

            if (mReportsManager != null)
            {
                mReportsManager.Dispose();
                mReportsManager = null;
            }

            Info.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdated);

            Info.UpdateCurrentLocation(null);

            mExitCallback?.Invoke();
        }

        /// <summary>
        /// Returns true only when the selected tab's content is a FrameworkElement whose
        /// DataContext is an IAdminTabItem reporting IsChanged. No selected tab, other content or
        /// another DataContext type all give false.
        /// </summary>
        public bool AreThereUnsavedChanges()
        {
            var tab = SelectedTabItem;
            if (SelectedTabItem != null)
                return (tab.Content as System.Windows.FrameworkElement)?.DataContext is ToolControlGUI.AdminClient.IAdminTabItem adminTabItem && adminTabItem.IsChanged;

            return false;
        }

        /// <summary>
        /// The location argument is not used; the device location id and the current location id
        /// are read from Info. Because Info.CurrentLocation.Id is dereferenced, a current location
        /// must be set whenever this runs. The result of IsDescendant becomes LocalModeEnabled.
        /// </summary>
        private void OnCurrentLocationUpdated(WcfLocation location)
        {
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                LocalModeEnabled = new LocationTreeDb(conn).IsDescendant(new WcfIdRelation
                {
                    Id1 = Info.DeviceLocation.Id,
                    Id2 = Info.CurrentLocation.Id
                });
                return;
            }
        }

        /// <summary>
        /// Any result code other than SuccessfulLogin, whether the login failed or was cancelled,
        /// is logged, plays the BadAccess sound and leaves admin mode through Exit.
        /// </summary>
        private void LogInCheck()
        {
            ToolControlGUI.ServiceInterface.ServiceHelper.AdminLoginCheck(Info, ConditionLocations.AdminModeManager_LogInCheck, null, false, c =>
            {
                if (c == ConditionCodes.SuccessfulLogin)
                    return;

                Log.Write(string.Format("Login failed or cancelled, leaving admin mode: {0}", c));
                Info.EventManager.GetEvent<SoundRequestEvent>()
                   .Publish(new GuiShared.SoundInfo(SoundFiles.BadAccess, null));
                Exit();
            });
        }

        private void ExecuteUpdateCurrentLocation()
        {
            // The picker starts at the current location's id and hands its result to
            // OnNewLocationPicked.
            new LocationTreePickerOverlayVM(Info, GUIStrings.SelectHomeLocation, Info.CurrentLocation.Id, OnNewLocationPicked).Launch();
        }

        /// <summary>
        /// With no active tab there is nothing unsaved, so the command is enabled.
        /// </summary>
        private bool CanExecuteUpdateCurrentLocation()
        {
            if (CurrentScreenManager == null)
                return true;
            return !CurrentScreenManager.IsChanged;
        }

        /// <summary>
        /// A null pick leaves the current location unchanged. Otherwise the full location is loaded
        /// by primary key before it is passed to Info.UpdateCurrentLocation.
        /// </summary>
        private void OnNewLocationPicked(LocationTreeDisplay obj)
        {
            if (obj == null)
                return;

            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                Info.UpdateCurrentLocation(new WcfLocationGetter(conn).GetByPrimaryKey(obj.Id));
                return;
            }
        }
    }
}
