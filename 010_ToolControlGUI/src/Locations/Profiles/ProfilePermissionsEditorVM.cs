/*
 * Runs the profile permission editor grid. Construction loads the current employee's edit right
 * and the status types, builds the default profile choices and the grouped permission rows,
 * flattens them into one sorted and filtered collection view, and fills one data column per active
 * profile. New, Edit and Delete put a profile into a pending state only while nothing else is
 * pending, and GetUpdate turns that profile's column back into a WcfProfile for saving. Profile
 * update events from a background thread reload the grid unless they would overwrite local edits
 * to the same profile.
 */
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Constants;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlGUI.WpfResources;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilePermissionsEditorVM : AbstractMainEditorVM
    {
        private bool mCanEditInfo;
        public bool CanEditInfo { get { return mCanEditInfo; } set { mCanEditInfo = value; OnPropertyChanged("CanEditInfo"); } }
        public ObservableCollectionRange<CustomColumnInfo> DataColumns { get; } = new ObservableCollectionRange<CustomColumnInfo>();
        public List<ProfileEntry> Profiles { get; } = new List<ProfileEntry>();
        public List<DefaultProfileHeader> DefaultProfiles { get; } = new List<DefaultProfileHeader>();
        /// <summary>
        /// Headers followed by their children; the view sorts this list, and GetUpdate reads its
        /// non-header rows in this order to build a profile's permissions.
        /// </summary>
        private readonly List<BaseRow> AllPermissions = new List<BaseRow>();
        /// <summary>
        /// Serializes profile update events, which are delivered on a background thread.
        /// </summary>
        private readonly object mUpdateLockObject = new object();
        public ICollectionView ScreenObjectCollectionView { get; private set; }
        private readonly List<GroupHeader> GroupItems;

        private readonly Func<bool> mGetParentIsChangedCallback;
        /// <summary>
        /// Set while a copied profile is pending, so a refresh can show the granting reminder.
        /// </summary>
        private bool mAddingNewProfile;

        public ProfilePermissionsEditorVM(IDisplayManagerInfo info, Func<bool> isChangedCallback)
            : base(info, 0, true)
        {
            mGetParentIsChangedCallback = isChangedCallback;

            List<WcfStatusType> statusTypes;
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Entry 389 of the employee's combined permissions at the root location becomes
                // CanEditInfo, which gates New, Edit and Delete.
                CanEditInfo = new ProfileDb(conn, false).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID)[389];
                statusTypes = new WcfStatusTypeGetter(conn).GetAll();
            }

            // Defaults must be filled before the headers are built, since each header keeps a
            // reference to this list for matching.
            SetupDefaultProfiles();

            ExpandCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileExpandGroup, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    ExecuteExpandCommand(x);
                }
            };

            // New, Edit and Delete need edit rights and no pending change, and each sets
            // IsChanged, so only one profile becomes pending at a time.
            NewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileNewButton, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ModifyCommandsCanExecute(),
                ExecuteDelegate = x =>
                {
                    NewCommandExecute(x);
                }
            };

            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileEditButton, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ModifyCommandsCanExecute(),
                ExecuteDelegate = x =>
                {
                    EditCommandExecute(x);
                }
            };

            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ProfileDeleteButton, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ModifyCommandsCanExecute(),
                ExecuteDelegate = x =>
                {
                    DeleteCommandExecute(x);
                }
            };

            GroupItems = ConstructGroupHeaderList(DefaultProfiles, statusTypes);
            // Each header goes in before its children; the IsHeader descending sort keeps it at
            // the top of its group in the view.
            foreach (var header in GroupItems)
            {
                AllPermissions.Add(header);
                AllPermissions.AddRange(header.Children);
            }

            // Profiles are loaded only after the rows exist, because adding a column appends to
            // every header and child.
            RefreshProfiles();

            // The view is created and configured on the UI thread; it sorts by group, headers
            // first, then by name, and shows only rows passing DataRowFilter.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
				ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(AllPermissions);
				ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription("GroupNum", ListSortDirection.Ascending));
				ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription("IsHeader", ListSortDirection.Descending));
				ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
				ScreenObjectCollectionView.Filter = DataRowFilter;
			});
            BaseThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView, true);
            // Removed again in Dispose.
            Info.EventManager.GetEvent<GuiShared.Events.ProfileUpdateEvent>().Subscribe(OnProfileUpdate, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            Info.EventManager.GetEvent<GuiShared.Events.ProfileUpdateEvent>().Unsubscribe(OnProfileUpdate);
            base.Dispose();
        }

        /// <summary>
        /// Builds eight groups with GroupNum 0 to 7 in this order; only the status group also gets
        /// one Set and one Clear row per status type.
        /// </summary>
        public static List<GroupHeader> ConstructGroupHeaderList(List<DefaultProfileHeader> defaultProfiles, List<WcfStatusType> statusTypes)
        {
            var headers = new List<GroupHeader>();
            int group = 0;

            headers.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_EmployeesTab, group++, PermissionsGroupings.EmployeeGroupPermissions, defaultProfiles));
            headers.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_LocationsTab, group++, PermissionsGroupings.LocationGroupPermissions, defaultProfiles));
            headers.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_GroupsTab, group++, PermissionsGroupings.GroupGroupPermissions, defaultProfiles));
            headers.Add(GroupHeader.GroupBuilder(GUIStrings.Devices, group++, PermissionsGroupings.DeviceAccessGroupPermissions, defaultProfiles));

            var statusGroupHead = GroupHeader.GroupBuilder(GUIStrings.Status, group++, PermissionsGroupings.ToolStatusGroupPermissions, defaultProfiles);
            GroupHeader.AppendStatusPermsToGroupHeader(statusGroupHead, statusTypes);
            headers.Add(statusGroupHead);

            headers.Add(GroupHeader.GroupBuilder(GUIStrings.SystemConfiguration, group++, PermissionsGroupings.SystemGroupPermissions, defaultProfiles));
            headers.Add(GroupHeader.GroupBuilder(EnumStrings.HotLinkTargetTypes_ToolsTab, group++, PermissionsGroupings.ToolGroupPermissions, defaultProfiles));
            headers.Add(GroupHeader.GroupBuilder(GUIStrings.Reports, group++, PermissionsGroupings.ReportsGroupPermissions, defaultProfiles));
            return headers;
        }

        private void OnProfileUpdate(int id)
        {
            lock (mUpdateLockObject)
            {
                RefreshFromUpdate(id);
            }
        }

        /// <summary>
        /// If the parent or this editor has no pending change, the grid is simply reloaded. If both
        /// have changes, the update is ignored unless it concerns the profile being edited; then
        /// the user is told and the edits are dropped.
        /// </summary>
        private void RefreshFromUpdate(int id)
        {
            if (!mGetParentIsChangedCallback() || !IsChanged)
            {
                // The reminder appears when a copied profile is pending here while the parent
                // reports no change.
                if(mAddingNewProfile && !mGetParentIsChangedCallback() && IsChanged)
                {
                    new MessageOverlayVM(GUIStrings.Warning + ": " + GUIStrings.ProfileGrantingReminder, Info).Launch();
                }
                ClearChanges();
            }
            else
            {
                var profile = Profiles.FirstOrDefault(p => p.Id == id);
                if (profile != null && profile.Editing)
                {
                    new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, Info).Launch();
                    ClearChanges();
                }
            }
        }

        /// <summary>
        /// Reloads from the database, which drops any pending edit, deletion or copied column.
        /// </summary>
        public override void ClearChanges()
        {
            RefreshProfiles();
            IsChanged = false;
            mAddingNewProfile = false;
        }

        /// <summary>
        /// Headers are always shown, child rows only while their group is expanded, and AlwaysHide
        /// rows never.
        /// </summary>
        private bool DataRowFilter(object obj)
        {
            var row = obj as BaseRow;
            if (row == null)
            {
                return false;
            }

            if (row.AlwaysHide)
            {
                return false;
            }

            if (row.IsHeader)
            {
                return true;
            }
            else
            {
                return row.GroupHeader?.IsExpanded ?? false;
            }
        }

        /// <summary>
        /// Index 0 is the none entry with a no-access profile, then each protected default found in
        /// priority order with consecutive indices, then the custom entry with a null Profile,
        /// which GroupHeader takes as the match of last resort. Example: three priority names with
        /// one unknown give (None) 0, defaults 1 and 2, (Custom) 3.
        /// </summary>
        private void SetupDefaultProfiles()
        {
            DefaultProfiles.Clear();
            DefaultProfiles.Add(new DefaultProfileHeader("(" + GUIStrings.None + ")", 0, ProfileDefaults.NoAccessProfile.Generator()));
            int index = 1;
            foreach (string profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                var protectedProfileInfo = ProfileDefaults.ProtectedNameCreators.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (protectedProfileInfo != null)
                {
                    DefaultProfiles.Add(new DefaultProfileHeader(protectedProfileInfo.Name, index, protectedProfileInfo.Generator()));
                    ++index;
                }
                else
                {
                    Log.Write(Common.Log.Type.Debug, profileName + " not found");
                }
            }
            DefaultProfiles.Add(new DefaultProfileHeader("(" + GUIStrings.Custom + ")", index, null));
        }

        /// <summary>
        /// Column order is the name column, then unprotected profiles by name, then protected
        /// defaults in priority order; active protected profiles not in that order get no column.
        /// </summary>
        private void RefreshProfiles()
        {
            List<WcfProfile> profilesResult;
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
				profilesResult = new WcfProfileGetter(conn).FilterByActive();
            }

            Profiles.Clear();
            DataColumns.Clear();

            // Per-column state is cleared first so the first profile added becomes column 0 in
            // every row.
            foreach (var h in GroupItems)
            {
                h.ClearAllProfiles();
            }

            DataColumns.Add(new ProfilesNameColumnInfo());
            foreach (var profileName in profilesResult.Where(p => !p.Protected).OrderBy(p => p.Name))
            {
                AddProfileColumn(profileName);
            }

            foreach (string profileName in ProfileDefaults.DefaultProfilesPriorityOrder)
            {
                var profile = profilesResult.FirstOrDefault(p => string.Equals(p.Name, profileName, StringComparison.OrdinalIgnoreCase));
                if (profile != null)
                {
                    AddProfileColumn(profile);
                }
                else
                {
                    Log.Write(Common.Log.Type.Debug, profileName + " not found");
                }
            }
        }

        private void AddProfileColumn(WcfProfile profile)
        {
            // The name column sits at DataColumns[0], so profile column n is DataColumns[n + 1].
            // With only the name column present, Count is 1 and the profile gets index 0, the same
            // index it gets in Profiles and in the rows' lists.
            int col = DataColumns.Count - 1;

            foreach (var header in GroupItems)
            {
                header.AddProfile(profile);
            }

            Profiles.Add(new ProfileEntry(profile));
            DataColumns.Add(new ProfilesDataColumn(profile, col, DefaultProfiles));
        }

        public ICommand ExpandCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand NewCommand { get; }
        public ICommand EditCommand { get; }

        private bool ModifyCommandsCanExecute()
        {
            return CanEditInfo && !IsChanged;
        }

        private void ExecuteExpandCommand(object target)
        {
            // For a header row, GroupHeader is the row itself, so a header or any child toggles
            // its group; the view refresh reapplies the filter.
            if (target is BaseRow header)
            {
                header.GroupHeader.IsExpanded = !header.GroupHeader.IsExpanded;
                BaseThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView, true);
            }
        }

        private void EditCommandExecute(object x)
        {
            // The command parameter is the profile column index and must be a boxed int.
            int index = (int)x;
            Profiles[index].Editing = true;
            IsChanged = true;
            Log.Write("Profile " + Profiles[index].DisplayName + " entering edit mode");
        }

        private void NewCommandExecute(object x)
        {
            // Reads the chosen profile from the database, renames it, sets Id to -1 and clears
            // Protected, then appends it as the last column in edit mode.
            int index = (int)x;
            ProfileEntry item = Profiles[index];
            WcfProfile data;
            using(var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                data = new WcfProfileGetter(conn).GetByPrimaryKey(item.Id);
            }
            data.Name += " -copy";
            data.Id = -1;
            data.Protected = false;
            AddProfileColumn(data);
            Profiles.Last().Editing = true;
            IsChanged = true;
            mAddingNewProfile = true;
            Log.Write("Profile " + item.DisplayName + " copied for new");
        }

        private void DeleteCommandExecute(object x)
        {
            int index = (int)x;
            ProfileEntry item = Profiles[index];
            item.Deleting = true;
            IsChanged = true;
            Log.Write("Profile " + item.DisplayName + " marked for deletion");
        }

        /// <summary>
        /// Only the first profile flagged Editing or Deleting is sent; its permissions are read
        /// from every non-header row at that profile's column index, in AllPermissions order. If
        /// none is flagged, the callback gets null.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var modifiedProfile = Profiles.FirstOrDefault(p => p.Editing || p.Deleting);

            if(modifiedProfile != null)
            {
                int profileColumnIndex = Profiles.IndexOf(modifiedProfile);
                WcfProfile data = new WcfProfile
                {
                    Name = modifiedProfile.DisplayName,
                    Id = modifiedProfile.Id,
                    Protected = modifiedProfile.Protected,
                    Delete = modifiedProfile.Deleting,
                    Permissions = AllPermissions.Where(p => !p.IsHeader).Select(p => ((PermRow)p).GetPermissionForColumnIndex(profileColumnIndex)).ToArray()
                };
                callback.Invoke(new ProfilesGuiUpdater(data));
            }
            else
            {
                Log.Write(Common.Log.Type.Debug, "Could not find profile with Editing flag set");
                callback.Invoke(null);
            }
        }
    }
}
