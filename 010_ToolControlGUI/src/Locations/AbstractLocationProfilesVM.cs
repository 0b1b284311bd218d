using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.DisplayClasses;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.Locations
{
    /// <summary>
    /// Child editor of a location: the profile each employee (or group) has at the location,
    /// picked from the profiles the current employee may grant. Reloads on a new selection and
    /// when profiles or their grantings change.
    /// </summary>
    public abstract class AbstractLocationProfilesVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private int mSelectedId = -1;
        private List<ObjectProfilePicker> mItems = new List<ObjectProfilePicker>();
        #endregion

        protected AbstractLocationProfilesVM(IDisplayManagerInfo info)
        {
            mInfo = info;
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Subscribe(OnProfilesUpdated, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Subscribe(OnProfilesUpdated, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// The pickers of the objects at the location; isChangedCallback is called on a pick.
        /// </summary>
        protected abstract List<ObjectProfilePicker> GetProfilePickers(DbConnection dbConnection, int locationId, Action isChangedCallback);

        public List<ObjectProfilePicker> Items
        {
            get { return mItems; }
            private set
            {
                mItems = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        /// <summary>
        /// Cleared on every reload and set by the first pick after it.
        /// </summary>
        public bool IsChanged { get; private set; }

        /// <summary>
        /// Null when nothing was picked; otherwise every object with a profile (id other than -1).
        /// </summary>
        public List<WcfProfileRelation> GetUpdateData()
        {
            if (!IsChanged)
                return null;
            return Items.Where(p => p.SelectedProfile.Id != -1)
                .Select(p => new WcfProfileRelation { TargetID = p.ObjectId, ProfileID = p.SelectedProfile.Id }).ToList();
        }

        private void RefreshDisplay(int locationId)
        {
            mSelectedId = locationId;
            IsChanged = false;
            List<ObjectProfilePicker> items = new List<ObjectProfilePicker>();
            if (locationId >= 0)
            {
                using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    items = GetProfilePickers(dbConnection, locationId, OnSelectionChanged);
                }
            }
            Items = items;
        }

        private void OnSelectionChanged()
        {
            if (!IsChanged)
            {
                IsChanged = true;
                Changed?.Invoke();
            }
        }

        private void OnProfilesUpdated(int id)
        {
            // A reload drops unsaved picks; the user is told when there were some.
            if (IsChanged)
            {
                new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo).Launch();
            }
            RefreshDisplay(mSelectedId);
        }

        #region IObjectEditorSubUI
        public event Action Changed;
        public event Action ConflictingUpdate;

        public void ChangeSelection(int id, bool[] permissions)
        {
            RefreshDisplay(id);
        }

        /// <summary>
        /// A new location has nobody with a profile yet.
        /// </summary>
        public void CreateNew(int locationId, bool[] permissions)
        {
            RefreshDisplay(-1);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<ProfileUpdateEvent>().Unsubscribe(OnProfilesUpdated);
            mInfo.EventManager.GetEvent<ProfilesGrantingUpdateEvent>().Unsubscribe(OnProfilesUpdated);
        }
        #endregion
    }
}
