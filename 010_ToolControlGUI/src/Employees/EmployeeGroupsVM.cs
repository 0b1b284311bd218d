/*
 * Backs the group-membership tab for one employee. It loads every group with a member flag for the
 * selected employee, or for id -1 on a new one, into a filtered, sorted collection view. It
 * records whether any flag was changed and on request returns the ids of groups marked as member.
 * A group update event either reloads the view or, when there are unsaved edits, raises
 * ConflictingUpdate instead. Dispose must run to drop that subscription.
 */
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;

namespace ToolControlGUI.Employees
{
    public class EmployeeGroupsVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI
    {
        private CollectionViewSource mProfilePickerCollection;
        private int mSelectedId;
        private readonly Stopwatch mStopWatch = new Stopwatch();

        public EmployeeGroupsVM(IDisplayManagerInfo info) : base(info)
        {
            // The handler is subscribed on a background thread, so OnGroupUpdated runs off the UI
            // thread, and the view rebuild in UpdateCollectionView is marshalled back to it.
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.BackgroundThread, true);
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
            base.Dispose();
        }
        /// <summary>
        /// Runs when the shared filter changes, so ListViewFilter is applied again to every row on
        /// the UI thread.
        /// </summary>
        protected override void OnFilterRefresh()
        {
            ProfilePickerView?.RefreshOnUIThread();
        }

        public string HeaderText { get { return GUIStrings.Group; } }
        public ICollectionView ProfilePickerView { get; private set; }
        public bool IsChanged { get; set; }

        public event Action Changed;
        public event Action ConflictingUpdate;

        /// <summary>
        /// Selecting an employee reloads the groups for that id and throws away any unsaved flag
        /// changes.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            UpdateCollectionView(employeeId);
        }

        /// <summary>
        /// Returns null when nothing changed, which tells callers "no edit" apart from an empty
        /// membership list. Otherwise it reads the current Source on the UI thread and returns the
        /// ids of member rows, so rows (3, member), (5, not), (9, member) give [3, 9].
        /// </summary>
        public List<int> GetUpdateData()
        {
            if (IsChanged == false)
            {
                return null;
            }
            return ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => mProfilePickerCollection.Source as List<ObjectIsMemberDisplay>)
                .Where(obj => obj.IsMember)
                .Select(obj => obj.ObjectId)
                .ToList();
        }

        private void UpdateCollectionView(int employeeId)
        {
            // The database query runs on the calling thread and only the view rebuild runs on the
            // UI thread. The stopwatch times both for the log line.
            mStopWatch.Restart();
            List<ObjectIsMemberDisplay> items;
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // The callback goes to the database layer together with the current employee's id.
                // Flag changes reported through it set IsChanged.
                items = new EmployeesGroupsDb(conn).GetGroupMembersWithDisplayForEmployee(employeeId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The old view's first sort description is captured before the view is replaced,
                // so a column sort chosen by the user survives a reload. On the first load there
                // is no view, this is null, and ObjectName ascending is used.
                var origSortDesc = ProfilePickerView?.SortDescriptions.FirstOrDefault();
                mProfilePickerCollection = new CollectionViewSource { Source = items };
                ProfilePickerView = mProfilePickerCollection.View;
                ProfilePickerView.Filter = ListViewFilter;
                OnPropertyChanged("ProfilePickerView");
                if(origSortDesc != null)
			            ProfilePickerView.SortDescriptions.Add(origSortDesc.Value);
                else
                    ProfilePickerView.SortDescriptions.Add(new SortDescription("ObjectName", ListSortDirection.Ascending));
            });
            Common.Log.Write($"Build grid took {mStopWatch.ElapsedMilliseconds} msecs");
        }

        /// <summary>
        /// A row shows only if it is an ObjectIsMemberDisplay, its IsVisible is set and the shared
        /// filter predicate accepts it.
        /// </summary>
        private bool ListViewFilter(object item)
        {
            return item is ObjectIsMemberDisplay obj && obj.IsVisible && FilterPredicate.Invoke(item);
        }

        /// <summary>
        /// Raises Changed only on the first edit after a load. Later edits leave IsChanged true
        /// without raising it again.
        /// </summary>
        private void OnSelectionChangedCallback()
        {
            if (IsChanged == false)
            {
                IsChanged = true;

                Changed?.Invoke();
            }
        }

        /// <summary>
        /// A reload would reset IsChanged and lose unsaved edits, so ConflictingUpdate is raised
        /// instead. With no edits, the current selection is reloaded whichever group id changed.
        /// </summary>
        private void OnGroupUpdated(int updatedId)
        {
            if (IsChanged)
            {
                ConflictingUpdate?.Invoke();
            }
            else
            {
                RefreshDisplay(mSelectedId);
            }
        }
    }
}
