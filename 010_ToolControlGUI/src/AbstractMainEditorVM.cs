using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.Update;
using GuiShared.GuiUpdaters;
using ToolControlGUI.AdminClient;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI
{
    /// <summary>
    /// Details area of an admin tab: a set of child editors that all show the selected item, with
    /// the permissions of the current employee at the item's location, and that together build the
    /// update to save.
    /// </summary>
    public abstract class AbstractMainEditorVM : ToolControlGUI.Shared.AbstractDataErrorInfoProvider, IDisposable
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private readonly List<IObjectEditorSubUI> mChildEditors = new List<IObjectEditorSubUI>();

        /// <summary>
        /// Id of the item shown; -1 when nothing is selected or the item is new.
        /// </summary>
        protected int mSelectedId = -1;

        /// <summary>
        /// Permissions indexed by Permissions value; null until an item is selected or created.
        /// </summary>
        protected bool[] mPermissions;

        private bool mIsChanged;
        private bool mIsNew;
        #endregion

        protected AbstractMainEditorVM(IDisplayManagerInfo info, PrincipalPermissions principalLevel = PrincipalPermissions.LocationPermissions,
            bool serverConnectionNeeded = true, bool allowEdits = true)
        {
            mInfo = info;
            PrincipalLevel = principalLevel;
            ServerConnectionNeeded = serverConnectionNeeded;
            AllowEdits = allowEdits;
        }

        #region Properties
        public IDisplayManagerInfo Info => mInfo;

        public PrincipalPermissions PrincipalLevel { get; }

        public bool ServerConnectionNeeded { get; }

        public bool AllowEdits { get; }

        protected IEnumerable<IObjectEditorSubUI> ChildEditors => mChildEditors;

        public virtual bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        /// <summary>
        /// True from CreateNewItem until another item is selected or the changes are cleared.
        /// </summary>
        public bool IsNew
        {
            get { return mIsNew; }
            protected set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged(nameof(IsNew));
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// A child editor (or the editor itself) was edited.
        /// </summary>
        public event Action Changed;

        /// <summary>
        /// The item shown was changed elsewhere while being edited.
        /// </summary>
        public event Action ConflictingUpdate;

        protected void FireChanged()
        {
            Changed?.Invoke();
        }
        #endregion

        #region Child editors
        protected void AddChildEditor(IObjectEditorSubUI editor)
        {
            mChildEditors.Add(editor);
            editor.Changed += OnChildChanged;
            editor.ConflictingUpdate += OnChildConflictingUpdate;
        }

        private void OnChildChanged()
        {
            IsChanged = true;
            FireChanged();
        }

        private void OnChildConflictingUpdate()
        {
            ConflictingUpdate?.Invoke();
        }
        #endregion

        #region Selection and new items
        /// <summary>
        /// Location whose permissions apply to the selection; -1 for none. Editors without a
        /// list to select from (the settings) do not support it.
        /// </summary>
        protected virtual int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public virtual void SelectedObjectChanged(IScreenObject newSelection)
        {
            mSelectedId = newSelection?.Id ?? -1;
            mPermissions = GetPermissions(GetLocationIdForNewSelection(newSelection));
            IsNew = false;
            foreach (var editor in mChildEditors)
            {
                editor.ChangeSelection(mSelectedId, mPermissions);
            }
            IsChanged = false;
        }

        /// <summary>
        /// Sets up a new item; the result tells the caller whether one was created. Not supported
        /// unless a derived editor creates items.
        /// </summary>
        public virtual void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts a new item homed at homeLocationId: the child editors get CreateNew, unless
        /// createNew is given, which then does it with the home location and its permissions.
        /// </summary>
        protected void CreateNewItem(int homeLocationId, Action<int, bool[]> createNew = null)
        {
            mSelectedId = -1;
            mPermissions = GetPermissions(homeLocationId);
            IsNew = true;
            if (createNew != null)
            {
                createNew(homeLocationId, mPermissions);
            }
            else
            {
                foreach (var editor in mChildEditors)
                {
                    editor.CreateNew(homeLocationId, mPermissions);
                }
            }
        }

        /// <summary>
        /// Whether the current employee may add or remove the selected item; false unless a
        /// derived editor says otherwise.
        /// </summary>
        public virtual bool CanAddRemoveSelectedItem()
        {
            return false;
        }

        private bool[] GetPermissions(int locationId)
        {
            if (locationId < 0)
                return null;

            bool[] permissions;
            using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                permissions = new ProfileDb(connection, false).GetEmployeeCombinedPermissions(mInfo.CurrentEmployee.Id, locationId);
            }
            if (PrincipalLevel == PrincipalPermissions.AlwaysHavePermissions)
            {
                permissions = Enumerable.Repeat(true, permissions.Length).ToArray();
            }
            return permissions;
        }
        #endregion

        #region Saving
        /// <summary>
        /// Hands the update of the edits to the callback; not supported by editors that save
        /// their own way.
        /// </summary>
        public virtual void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The update deleting (or restoring) the item shown; not supported by editors whose
        /// items cannot be deleted.
        /// </summary>
        public virtual IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws the edits away: the child editors reload the selected item.
        /// </summary>
        public virtual void ClearChanges()
        {
            IsNew = false;
            foreach (var editor in mChildEditors)
            {
                editor.ChangeSelection(mSelectedId, mPermissions);
            }
            IsChanged = false;
        }
        #endregion

        public virtual void Dispose()
        {
            foreach (var editor in mChildEditors)
            {
                editor.Changed -= OnChildChanged;
                editor.ConflictingUpdate -= OnChildConflictingUpdate;
                editor.Dispose();
            }
            mChildEditors.Clear();
        }
    }
}
