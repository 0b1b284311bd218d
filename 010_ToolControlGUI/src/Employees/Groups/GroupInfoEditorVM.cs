/*
 * Edits a group's own fields and its home location, for an existing group or a new unsaved one.
 * ChangeSelection and CreateNew first set the two edit flags from the permissions array, then load
 * the group and its home location from the database. Assigning Group clears the change flag and
 * moves a property-change handler onto the new object, so its first edit raises Changed. The
 * home-location command is enabled by CanChangeHomeLocation and opens a location picker. The
 * picked location is written to both HomeLocation and Group.HomeLocationId.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Database.DalFactory;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupInfoEditorVM : NotifyPropertyChangedBase, IObjectEditorSubUI
    {

        private readonly IDisplayManagerInfo mInfo;
        /// <summary>
        /// Reset whenever Group is assigned and set by the first property change on that group.
        /// </summary>
        private bool mIsChanged;
        private bool mIsNew;
        private WcfGroup mGroup;
        private LocationTreeDisplay mHomeLocation;
        private bool mCanEditInfo;
        private bool mCanChangeHomeLocation;

        public event Action Changed;

        public event Action ConflictingUpdate;

        public GroupInfoEditorVM(IDisplayManagerInfo info)
        {
            mInfo = info;

            // CanExecute mirrors CanChangeHomeLocation, so the command follows the permission flag
            // set on each selection.
            ChangeHomeLocationCommand = new AdvancedCommand(info.ErrorHandlerFactory,
                ConditionLocations.ProfilesManagerForm | ConditionLocations.GroupEditFields,
                HandlerType.DisplayOverlay_UI, true)
            {
                CanExecuteDelegate = x => ChangeHomeLocationCanExecute(),
                ExecuteDelegate = x => ChangeHomeLocationExecute()
            };
        }

        public void Dispose()
        {
            // Going through the setter detaches the property-change handler from the last group.
            Group = null;
        }
        public bool IsNew
        {
            get => mIsNew;
            set
            {
                if (mIsNew != value)
                {
                    mIsNew = value;
                    OnPropertyChanged("IsNew");
                }
            }
        }

        public WcfGroup Group
        {
            get => mGroup;
            // The old group's handler is removed before the new group is stored, so edits to a
            // previously selected group no longer raise Changed.
            private set
            {
                if (mGroup != null)
                {
                    RemovePropertyChangeHandler(mGroup);
                }

                mGroup = value;
                mIsChanged = false;

                if (mGroup != null)
                {
                    // Raises Changed only once per assigned group, because the flag stays set
                    // until the next assignment.
                    AddPropertyChangeHandler(mGroup, () =>
                    {
                        if (!mIsChanged)
                        {
                            mIsChanged = true;
                            Changed?.Invoke();
                        }
                    });
                }

                OnPropertyChanged("Group");
            }
        }

        public LocationTreeDisplay HomeLocation
        {
            get => mHomeLocation;
            set
            {
                mHomeLocation = value;
                OnPropertyChanged("HomeLocation");
            }
        }

        public bool CanEditInfo
        {
            get => mCanEditInfo;
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged("CanEditInfo");
                }
            }
        }

        public bool CanChangeHomeLocation
        {
            get => mCanChangeHomeLocation;
            set
            {
                if (mCanChangeHomeLocation != value)
                {
                    mCanChangeHomeLocation = value;
                    OnPropertyChanged("CanChangeHomeLocation");
                }
            }
        }

        public ICommand ChangeHomeLocationCommand
        {
            get;
        }

        /// <summary>
        /// If no group exists for the id, Group and HomeLocation both end up null. HomeLocation is
        /// cleared after Group is set, so a stale location never stays paired with the new group.
        /// </summary>
        public void ChangeSelection(int id, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            IsNew = false;
            using (DbConnection conn = GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfGroup group = new WcfGroupGetter(conn).GetByPrimaryKey(id);
                Group = group;
                HomeLocation = null;
                if (group != null)
                {
                    // A missing location leaves HomeLocation null.
                    WcfLocation loc = new WcfLocationGetter(conn).GetByPrimaryKey(group.HomeLocationId);
                    if (loc != null)
                    {
                        HomeLocation = new LocationTreeDisplay(loc, -1);
                    }
                }
            }
        }

        /// <summary>
        /// A null array turns both flags off. Otherwise the array is indexed by Permissions values,
        /// so it must be long enough to cover AddEditGroupInfo and EditGroupHomeLoc.
        /// </summary>
        private void SetupPropertiesForNewSelection(bool[] permissions)
        {
            CanEditInfo = permissions != null && permissions[(int)Permissions.AddEditGroupInfo];
            CanChangeHomeLocation = permissions != null && permissions[(int)Permissions.EditGroupHomeLoc];
        }

        /// <summary>
        /// The new group has Id -1 and an empty name, and is placed at the given home location.
        /// IsNew is set only after the location lookup finishes.
        /// </summary>
        public void CreateNew(int homeLocationId, bool[] permissions)
        {
            SetupPropertiesForNewSelection(permissions);
            WcfGroup newGroup = new WcfGroup() { Id = -1, HomeLocationId = homeLocationId, Name = string.Empty };
            // Assigning here resets the change flag, so the default values do not count as an
            // edit.
            Group = newGroup;
            using (DbConnection conn = GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                WcfLocation loc = new WcfLocationGetter(conn).GetByPrimaryKey(newGroup.HomeLocationId);
                if (loc != null)
                {
                    HomeLocation = new LocationTreeDisplay(loc, -1);
                }
            }
            IsNew = true;
        }

        private bool ChangeHomeLocationCanExecute()
        {
            return CanChangeHomeLocation;
        }
        /// <summary>
        /// Group must already be set by ChangeSelection or CreateNew. The picker starts at the
        /// current home location and is limited by EditGroupHomeLoc.
        /// </summary>
        private void ChangeHomeLocationExecute()
        {
            new LocationTreePickerOverlayVM(mInfo, Permissions.EditGroupHomeLoc, GUIStrings.SelectHomeLocation, Group.HomeLocationId, OnHomeLocationPicked).Launch();
        }

        /// <summary>
        /// A null selection leaves both the display and the group unchanged.
        /// </summary>
        private void OnHomeLocationPicked(LocationTreeDisplay selection)
        {
            if (selection != null)
            {
                HomeLocation = selection;
                Group.HomeLocationId = selection.Id;
            }
        }
    }
}
