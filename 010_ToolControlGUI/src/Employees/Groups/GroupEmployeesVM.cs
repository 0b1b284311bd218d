/*
 * Lists employees as member or non-member rows for one group and tracks whether the user has
 * toggled any of them. Selecting or creating a group clears the change flag and reloads the rows
 * from the database on the calling thread. It then rebuilds the collection view on the UI thread,
 * keeping the earlier first sort or falling back to name ascending. Row edits report through a
 * callback that raises Changed once per loaded selection, and GetUpdateData turns the rows into
 * member ids. Employee update events either raise ConflictingUpdate while edits are pending or
 * reload the current group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;


using static Database.DalFactory;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupEmployeesVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {

        public string HeaderText => GUIStrings.Employee;

        public ICollectionView ProfilePickerView
        {
            get;
            private set;
        }

        /// <summary>
        /// Cleared on every reload and set by the first toggle. GetUpdateData returns null while it
        /// is false, so callers can tell "no edits" apart from an empty membership list.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Kept so GetUpdateData can read the row list behind the view. It is replaced on every
        /// reload, so toggles made on the old rows are dropped.
        /// </summary>
        private CollectionViewSource mProfilePickerCollection;

        /// <summary>
        /// The group id last loaded, -1 for a new group, so an employee update can reload the same
        /// group.
        /// </summary>
        private int mSelectedId;
        public GroupEmployeesVM(IDisplayManagerInfo info) : base(info)
        {
            // Delivered on a background thread; OnEmployeeUpdated moves its check and reload onto
            // the UI thread, where selection and toggles are changed.
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Subscribe(OnEmployeeUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<EmployeeUpdateEvent>().Unsubscribe(OnEmployeeUpdated);
            base.Dispose();
        }

        /// <summary>
        /// The view is null until the first selection has loaded, so a filter refresh before then
        /// does nothing.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            ICollectionView collection = ProfilePickerView;
            collection?.RefreshOnUIThread();
        }

        public event Action Changed;

        public event Action ConflictingUpdate;

        /// <summary>
        /// Write access is not taken from the permissions array; it is worked out from the database
        /// during the reload.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // If no group is found for -1, the reload falls back to location -1 for the
            // write-access check.
            RefreshDisplay(-1);
        }

        private void RefreshDisplay(int groupId)
        {
            mSelectedId = groupId;
            IsChanged = false;
            UpdateCollectionView(groupId);
        }

        /// <summary>
        /// Returns null when nothing was toggled, otherwise the ObjectId of each row with IsMember
        /// set. For example, rows 3 (member), 5 (not) and 8 (member) give [3, 8]. The source list
        /// is read on the UI thread because the view was built there.
        /// </summary>
        public List<int> GetUpdateData()
        {
            if (!IsChanged)
            {
                return null;
            }
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectIsMemberDisplay>)
                .Where(obj => obj.IsMember)
                .Select(obj => obj.ObjectId)
                .ToList();
        }

        /// <summary>
        /// The connection is closed before any UI work starts. Write access means EditGroup
        /// permission for the current employee at the group's home location, and it is passed to
        /// the row loader together with the change callback.
        /// </summary>
        private void UpdateCollectionView(int groupId)
        {
            List<ObjectIsMemberDisplay> items;
            using (DbConnection conn = GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfGroup group = new WcfGroupGetter(conn).GetByPrimaryKey(groupId);
                // A missing group, such as the -1 of a new one, yields location -1.
                int locId = group?.HomeLocationId ?? -1;
                bool hasWriteAccess = new LocationTreeDb(conn)
                    .PermissionCheck(mInfo.CurrentEmployee.Id, locId, Permissions.EditGroup);
                items = new EmployeesGroupsDb(conn)
                    .GetEmployeeMembersWithDisplayForGroup(groupId, mInfo.CurrentEmployee.Id
                                                         , hasWriteAccess
                                                         , OnSelectionChangedCallback);
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                ICollectionView collection = ProfilePickerView;
                // Only the first sort description carries over. On the first load there is no view
                // yet, so prevSort is null and the name sort is applied.
                SortDescription? prevSort = collection?.SortDescriptions.FirstOrDefault();
                // A new source and view are built each time rather than refilling the old list.
                mProfilePickerCollection = new CollectionViewSource { Source = items };
                ProfilePickerView = mProfilePickerCollection.View;
                ProfilePickerView.Filter = ListViewFilter;
                OnPropertyChanged(nameof(ProfilePickerView));
                if (prevSort != null)
                {
                    ProfilePickerView.SortDescriptions.Add(prevSort.Value);
                }
                else
                {
                    ProfilePickerView.SortDescriptions.Add(new SortDescription(nameof(ObjectIsMemberDisplay.ObjectName), ListSortDirection.Ascending));
                }
            });
        }

        /// <summary>
        /// Rejects anything that is not a row, and rows whose IsVisible is false, before the
        /// inherited FilterPredicate is consulted.
        /// </summary>
        private bool ListViewFilter(object item)
        {
            return item is ObjectIsMemberDisplay empDisplay && empDisplay.IsVisible && FilterPredicate(item);
        }
        /// <summary>
        /// Only the first change after a reload raises Changed; later toggles stay silent until
        /// RefreshDisplay clears the flag.
        /// </summary>
        private void OnSelectionChangedCallback()
        {
            if (!IsChanged)
            {

                IsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Any employee update triggers this, whatever its id. Pending edits are kept, and
        /// ConflictingUpdate is raised instead of reloading.
        /// </summary>
        private void OnEmployeeUpdated(int updatedId)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                if (IsChanged)
                {
                    ConflictingUpdate?.Invoke();
                }
                else
                {
                    RefreshDisplay(mSelectedId);
                }
            });
        }
    }
}
