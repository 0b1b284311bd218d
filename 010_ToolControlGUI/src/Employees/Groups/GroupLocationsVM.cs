/*
 * Shows the location tree with the profile assigned to the selected group at each location, and
 * tracks edits. A reload fetches profile-picker rows for the group and builds them into a node
 * tree with TreeBuilder. It then copies each node's child list onto its picker, and logs the
 * elapsed time. GetUpdateData walks the pickers from every root and returns a relation for each
 * location whose selected profile id is not -1. Location, profile or profile-granting updates
 * always reload the current group, first showing a message when unsaved edits will be lost.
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
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Database.DalFactory;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupLocationsVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// The id last passed to RefreshDisplay, so update events can rebuild the same tree.
        /// </summary>
        private int mSelectedId;
        /// <summary>
        /// Reused across builds; it is restarted on each build to time the log line.
        /// </summary>
        private readonly Stopwatch mStopWatch = new Stopwatch();


        public GroupLocationsVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // All three handlers run on the UI thread.
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfileUpdated, ThreadOption.UIThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesGrantingUpdated, ThreadOption.UIThread, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfileUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesGrantingUpdated);
        }

        public ObservableCollectionRange<LocationTreeNode> TreeView
        {
            get;
            private set;
        }

        public event Action Changed;

        public event Action ConflictingUpdate;

        public bool IsChanged
        {
            get;
            set;
        }

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        /// <summary>
        /// Returns null when nothing changed. For example, root A with profile 4 and child B with
        /// profile -1 give one relation: TargetID of A, ProfileID 4. Locations left at -1 produce
        /// no relation.
        /// </summary>
        public List<WcfProfileRelation> GetUpdateData()
        {
            if (!IsChanged)
            {
                return null;
            }
            return TreeView
                .SelectMany(v => (v.Location as LocationTreeProfilePicker)
                    .Traverse()
                    .Where(loc => loc.SelectedProfile.Id != -1)
                    .Select(loc => new WcfProfileRelation() { TargetID = loc.Id, ProfileID = loc.SelectedProfile.Id }))
                .ToList();
        }

        private void RefreshDisplay(int employeeId)
        {
            mSelectedId = employeeId;
            IsChanged = false;
            BuildTree(employeeId);
        }

        private void OnSelectionChangedCallback()
        {
            if (!IsChanged)
            {

                IsChanged = true;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// The query receives OnSelectionChangedCallback, so the loaded pickers can report edits.
        /// The property change is raised only after the children are wired, so bindings see a
        /// complete tree.
        /// </summary>
        private void BuildTree(int selectedGroupId)
        {
            mStopWatch.Restart();
            List<LocationTreeProfilePicker> allLocations;
            using (DbConnection conn = GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                allLocations = new GroupsLocationsProfilesDb(conn).GetLocationsTreeProfilePickerForGroup(selectedGroupId, mInfo.CurrentEmployee.Id, OnSelectionChangedCallback);
            }
            TreeView = TreeBuilder.BuildEnabledNodeTree(allLocations);
            foreach (LocationTreeNode l in TreeView)
            {
                AssignTreeNodeChildrenToPickerChildren(l);
            }
            OnPropertyChanged(nameof(TreeView));
            mStopWatch.Stop();
            Common.Log.Write("Build G-L tree took " + mStopWatch.ElapsedMilliseconds + " msecs");
        }

        /// <summary>
        /// Recurses through the whole subtree. Every node's Location must be a
        /// LocationTreeProfilePicker, otherwise the cast here throws InvalidCastException.
        /// </summary>
        private void AssignTreeNodeChildrenToPickerChildren(LocationTreeNode node)
        {
            ((LocationTreeProfilePicker)node.Location).Children = node.Children.Select(c => c.Location as LocationTreeProfilePicker).ToList();
            foreach (LocationTreeNode child in node.Children)
            {
                AssignTreeNodeChildrenToPickerChildren(child);
            }
        }

        /// <summary>
        /// The ids of these updates are ignored; any update rebuilds the current tree.
        /// </summary>
        private void OnLocationUpdated(int updatedId)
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
        /// The reload happens whether or not there are edits. The message only tells the user that
        /// their edits were discarded; ConflictingUpdate is not raised here.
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
