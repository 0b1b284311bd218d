/*
 * Shows an employee's locations as a tree in which a profile can be picked for each location, and
 * turns the picks into profile relations to save. Each change of selection, or creating a new
 * employee, reloads the tree from the database and clears the changed flag. Pickers report edits
 * through a callback that raises Changed once per reload. The constructor subscribes to location,
 * group, profile and profile-granting updates on the UI thread, and Dispose removes those
 * subscriptions. Any of these updates reloads the shown employee and warns the user first if
 * unsaved picks would be lost.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;

using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeLocationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI, IDisposable
    {
        private readonly IDisplayManagerInfo mInfo;
        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }
        private readonly Stopwatch mStopWatch = new Stopwatch();
        /// <summary>
        /// Employee currently shown, which is -1 after CreateNew; UpdatedLoseChanges reloads this
        /// id.
        /// </summary>
        private int mSelectedId;

        public event Action Changed;

        public event Action ConflictingUpdate;

        public EmployeeLocationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Subscribe(OnGroupUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesGrantingUpdated, ThreadOption.UIThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<GroupUpdateEvent>().Unsubscribe(OnGroupUpdated);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
        }

        /// <summary>
        /// Set by the first picker edit and cleared by every reload; while it is false,
        /// GetUpdateData returns null.
        /// </summary>
        public bool IsChanged { get; set; }

        public void ChangeSelection(int id, bool[] permissions)
        {
            // Reloading discards any unsaved picks for the previous employee.
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            // Loads the tree with id -1, which is also stored for later reloads.
            RefreshDisplay(-1);
        }

        public List<WcfProfileRelation> GetUpdateData()
        {
            if (!IsChanged)
                return null;

            // Walks each root picker through the Children lists that BuildTree wires up, and skips
            // nodes whose selected profile id is -1, so only locations with a chosen profile
            // become relations.
            return TreeView.SelectMany(v => (v.Location as LocationTreeProfilePicker).Traverse()
                .Where(loc => loc.SelectedProfile.Id != -1).Select(loc => new WcfProfileRelation
                {
                    TargetID = loc.Id,
                    ProfileID = loc.SelectedProfile.Id
                })).ToList();
        }

        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            BuildTree(employeeId);
        }

        private void OnSelectionChangedCallback()
        {
            // Later edits return early, so listeners hear Changed only once after each reload.
            if (IsChanged)
            {
                return;
            }
            IsChanged = true;
            Changed?.Invoke();
        }

        private void BuildTree(int selectedEmployeeId)
        {
            mStopWatch.Restart();
            List<LocationTreeProfilePicker> employeeLocations;
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                // The callback lets every picker flag an edit; the connection is disposed once the
                // list is loaded.
                employeeLocations = new EmployeeLocationProfilesDb(conn).GetLocationsTreeProfilePickerForEmployee(selectedEmployeeId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }

            // TreeView gets a new collection rather than being refilled, which is why a
            // property-changed notification is raised afterwards.
            TreeView = TreeBuilder.BuildEnabledNodeTree(employeeLocations);

            foreach (LocationTreeNode node in TreeView)
            {
                AssignTreeNodeChildrenToPickerChildren(node);
            }

            OnPropertyChanged("TreeView");
            mStopWatch.Stop();
            Log.Write($"Build tree took {mStopWatch.ElapsedMilliseconds} msecs");
        }

        /// <summary>
        /// Copies the node hierarchy into each picker's Children, recursing depth-first, so
        /// GetUpdateData's traversal reaches nested locations.
        /// </summary>
        private void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
        {
            ((LocationTreeProfilePicker)node.Location).Children = node.Children.Select(c => c.Location as LocationTreeProfilePicker).ToList();
            foreach (LocationTreeNode child in node.Children)
            {
                AssignTreeNodeChildrenToPickerChildren(child);
            }
        }

        private void OnLocationUpdated(int updatedId)
        {
            UpdatedLoseChanges();
        }

        private void OnGroupUpdated(int updatedId)
        {
            UpdatedLoseChanges();
        }

        private void OnProfileUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        private void OnProfilesGrantingUpdated(int id)
        {
            UpdatedLoseChanges();
        }

        /// <summary>
        /// Any of the four update events ends here, and the warning is shown only when pending
        /// edits are about to be cleared by the reload.
        /// </summary>
        private void UpdatedLoseChanges()
        {
            if (IsChanged)
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo).Launch();
            }
            RefreshDisplay(mSelectedId);
        }
    }
}
