/*
 * View model for a grid in which each row is a target profile and each column a granting profile,
 * with a cell set when the column's profile may grant the row's profile. The constructor reads the
 * edit right, creates the row collection and its view on the UI thread, loads the grid and
 * subscribes to profile and granting update events. EditCommand puts one column's profile in edit
 * mode and marks the editor changed; GetUpdate then turns that column's cells into a granting
 * update. Update events reload the grid, except that with pending changes only an update to the
 * edited profile discards them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Constants;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfileGrantingEditorVM : AbstractMainEditorVM
    {
        public ProfileGrantingEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info, 0)
        {
            mGetParentIsChangedCallback = isChangedCallback;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();
                // Reads the current employee's combined permissions at the root location and takes
                // one fixed entry as the edit right.
                CanEditInfo = new ProfileDb(dbConnection, false).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[389];
            }
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PROFILE_GRANTING_EDIT)
            {
                CanExecuteDelegate = x => ModifyCommandsCanExecute(),
                ExecuteDelegate = x => EditCommandExecute(x)
            };
            // A WPF collection view belongs to the dispatcher of the thread that creates it, so
            // both are made on the UI thread. RefreshProfilesGranted fills ProfileRows, so it must
            // come after this.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ProfileRows = new ObservableCollectionRange<ProfilesGrantingRow>();
                ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(ProfileRows);
            });

            RefreshProfilesGranted();

            // Both handlers run on a background thread, which is why they serialize through
            // mUpdateLockObject. Dispose removes both subscriptions.
            Info.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdate, ThreadOption.BackgroundThread, true);
            Info.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfileGrantingUpdate, ThreadOption.BackgroundThread, true);
        }

        #region Properties

        private bool mCanEditInfo;

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                mCanEditInfo = value;
                OnPropertyChanged("CanEditInfo");
            }
        }

        public ICollectionView ScreenObjectCollectionView { get; private set; }

        public ObservableCollectionRange<ProfilesGrantingRow> ProfileRows { get; private set; }

        public ObservableCollectionRange<CustomColumnInfo> DataColumns { get; } =
            new ObservableCollectionRange<CustomColumnInfo>();

        public List<ProfileEntry> Profiles { get; } = new List<ProfileEntry>();

        #endregion Properties

        #region Data

        private readonly object mUpdateLockObject = new object();
        private readonly Func<bool> mGetParentIsChangedCallback;

        #endregion Data

        #region Construction and Destruction

        public override void Dispose()
        {
            Info.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfileGrantingUpdate);
            Info.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdate);

            base.Dispose();
        }

        /// <summary>
        /// The grid is reloaded only when the id is not among the loaded column profiles or the
        /// profile no longer exists in the database.
        /// </summary>
        private void OnProfileUpdate(int id)
        {
            lock (mUpdateLockObject)
            {
                WcfProfile profile;
                using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    dbConnection.Open();
                    profile = new WcfProfileGetter(dbConnection, null, null).GetByPrimaryKey(id);
                }

                //assure this isn't from our own update
                if (Profiles.FirstOrDefault(p => p.Id == id) == null || profile == null)
                    RefreshFromUpdate(id);
            }
        }

        private void OnProfileGrantingUpdate(int id)
        {
            lock (mUpdateLockObject)
            {
                RefreshFromUpdate(id);
            }
        }

        /// <summary>
        /// When this editor or its parent has no pending change there is nothing to keep, so the
        /// grid is reloaded. With pending changes, an update to the profile in edit mode warns the
        /// user and discards the edit; updates to other profiles leave it alone.
        /// </summary>
        private void RefreshFromUpdate(int id)
        {
            if (!mGetParentIsChangedCallback() || !IsChanged)
            {
                ClearChanges();
                return;
            }

            var p = Profiles.FirstOrDefault(pr => pr.Id == id);
            if (p != null && p.Editing)
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                ClearChanges();
            }
        }

        /// <summary>
        /// Rebuilds rows, Profiles and DataColumns together, so column n after the name column,
        /// Profiles[n] and each row's EnabledGrantings[n] all refer to the same profile. Rows and
        /// columns share one order: unprotected active profiles by name, then the default profiles
        /// in priority order. A missing default is logged and skipped in both passes.
        /// </summary>
        private void RefreshProfilesGranted()
        {
            List<WcfProfileGranting> profilesGranting;
            List<WcfProfile> profiles;
            using (var dbConnection = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                dbConnection.Open();

                profilesGranting = new ProfilesGrantingDb(dbConnection).GetProfilesGrantingList();
                profiles = new WcfProfileGetter(dbConnection, null, null).FilterByActive();
            }

            ProfileRows.Clear();
            Profiles.Clear();
            DataColumns.Clear();

            foreach (var profile in profiles.Where(p => !p.Protected).OrderBy(p => p.Name))
                addProfilesRow(profile, profilesGranting);

            foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                WcfProfile profile = profiles.FirstOrDefault(p =>
                    string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (profile != null)
                    addProfilesRow(profile, profilesGranting);
                else
                    Log.Write(Log.Type.Error, $"{profileName} not found");
            }

            //Add Profile Name Row
            DataColumns.Add(new ProfilesGrantingNameColumn("DisplayName"));

            //Add the dynamic columns
            foreach (var profile in profiles.Where(p => !p.Protected).OrderBy(p => p.Name))
                addProfilesColumn(profile, profilesGranting);

            foreach (var profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                WcfProfile profile = profiles.FirstOrDefault(p =>
                    string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (profile != null)
                    addProfilesColumn(profile, profilesGranting);
                else
                    Log.Write(Log.Type.Error, $"{profileName} not found");
            }
        }

        public override void ClearChanges()
        {
            RefreshProfilesGranted();
            IsChanged = false;
        }

        public ICommand EditCommand { get; }

        /// <summary>
        /// Once an edit starts IsChanged blocks the command, so a second edit cannot begin until
        /// changes are cleared.
        /// </summary>
        private bool ModifyCommandsCanExecute()
        {
            return CanEditInfo && !IsChanged;
        }

        #endregion Construction and Destruction

        /// <summary>
        /// The parameter is an index into Profiles, which is also the profile's column position
        /// after the name column. A parameter that is not an int fails the cast.
        /// </summary>
        private void EditCommandExecute(object x)
        {
            var rowIndex = (int) x;
            Profiles[rowIndex].Editing = true;
            IsChanged = true;
            Log.Write("Profile " + Profiles[rowIndex].DisplayName + " entering granting edit mode");
        }

        /// <summary>
        /// Uses the first profile marked Editing or Deleting and takes its position in Profiles as
        /// the column index. Each row with that cell set becomes one granting record. For example,
        /// if the edited profile is Profiles[2] and only the rows for profiles 7 and 9 are set in
        /// column 2, the update grants from the edited profile to 7 and to 9. With no such profile
        /// the callback receives null.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            ProfileEntry editedProfile = Profiles.FirstOrDefault(p => p.Editing || p.Deleting);
            if (editedProfile != null)
            {
                int profileColumnIndex = Profiles.IndexOf(editedProfile);

                WcfProfilesGrantingUpdate profilesGrantingUpdate = new WcfProfilesGrantingUpdate()
                {
                    ProfileId = editedProfile.Id,
                    ProfilesGranted = ProfileRows.Where(pr => pr.CanBeGrantedByProfileColumnIndex(profileColumnIndex))
                        .Select(row => new WcfProfileGranting()
                        {
                            GrantingProfileId = editedProfile.Id,
                            TargetProfileId = row.Id
                        }).ToArray()
                };
                callback(new ProfilesGrantingGuiUpdater(profilesGrantingUpdate));
            }
            else
            {
                Log.Write(Log.Type.Error, "Could not find profile with Editing flag set");
                callback(null);
            }
        }

        /// <summary>
        /// Deleting, restoring, selection by location and creating items are not supported in this
        /// editor.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        private void addProfilesRow(WcfProfile profile, List<WcfProfileGranting> profilesGranting)
        {
            ProfileRows.Add(new ProfilesGrantingRow(profile));
        }

        /// <summary>
        /// colIndex is read before the new column is added, so the name column is not counted: the
        /// first profile column gets 0 while DataColumns holds only the name column. Each existing
        /// row gets its cell before the entry and column are appended, which keeps rows, Profiles
        /// and columns the same length. Rows must therefore all exist before any column is added.
        /// </summary>
        private void addProfilesColumn(WcfProfile profile, List<WcfProfileGranting> profilesGranting)
        {
            var colIndex = DataColumns.Count - 1;
            foreach (var row in ProfileRows)
            {
                row.AddProfileColumn(profile, profilesGranting);
            }

            Profiles.Add(new ProfileEntry(profile));
            DataColumns.Add(new ProfilesGrantingColumn(profile, colIndex));

        }

    }
}
