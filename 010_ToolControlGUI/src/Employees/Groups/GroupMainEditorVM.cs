/*
 * Edits one employee group through a set of child editors: id card, info, locations, employees,
 * subscriptions and attachments. Each child is registered with AddChildEditor. Saving gathers the
 * group record from the info editor, the location profiles, and the employee list into a
 * WcfGroupUpdate wrapped in a GroupGuiUpdater. Creating a group needs a home location. The current
 * location is used when the employee holds GroupsAdd there and its type is a valid general home
 * location. Otherwise a location picker asks for one, and the outcome is reported through the
 * supplied callback.
 */
using System;
using System.Data.Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using WcfProfileRelation = ToolControlSystem.Wcf.WcfProfileRelation;

namespace ToolControlGUI.Employees.Groups
{
    public class GroupMainEditorVM : AbstractMainEditorVM
    {
        #region Constructor

        /// <summary>
        /// Permissions come from the current employee's profiles at the group's location.
        /// </summary>
        public GroupMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            IdCard = new GroupIdCardVM(info);
            AddChildEditor(IdCard);

            InfoEditor = new GroupInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            LocationsEditor = new GroupLocationsVM(info);
            AddChildEditor(LocationsEditor);

            EmployeesEditor = new GroupEmployeesVM(info);
            AddChildEditor(EmployeesEditor);

            SubscriptionsEditor = new GroupSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);

            AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Group, false);
            AddChildEditor(AttachmentsVM);
        }

        #endregion // constructor

        #region property getters

        public GroupInfoEditorVM InfoEditor { get; }

        public GroupIdCardVM IdCard { get; }

        public GroupEmployeesVM EmployeesEditor { get; }

        public GroupLocationsVM LocationsEditor { get; }

        public GroupSubscriptionsVM SubscriptionsEditor { get; }

        public AttachmentsVM AttachmentsVM { get; }

        #endregion // property getters

        #region base class overrides

        /// <summary>
        /// The callback is invoked synchronously with the full update.
        /// </summary>
        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            var update = new WcfGroupUpdate
            {
                Group = InfoEditor.Group,
                LocationProfiles = LocationsEditor?.GetUpdateData(),
                Employees = EmployeesEditor?.GetUpdateData()
            };
            callback.Invoke(new GroupGuiUpdater(update));
        }

        /// <summary>
        /// Only the group record is sent, with location profiles and employees left null.
        /// Deactivated is set on the group object returned by InfoEditor: a restore (true) sets it
        /// to false, and a delete sets it to true.
        /// </summary>
        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            var update = new WcfGroupUpdate();
            update.Group = InfoEditor.Group;
            update.LocationProfiles = null;
            update.Employees = null;
            update.Group.Deactivated = !restore;
            return new GroupGuiUpdater(update);
        }

        /// <summary>
        /// Selections that are not groups yield -1; groups report their home location id.
        /// </summary>
        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            if (newSelection is not WcfGroup group) return -1;
            return group.HomeLocationId;
        }
        #endregion // base class overrides

        /// <summary>
        /// The connection is used only for the permission and location-type checks. The picker
        /// callback does not use it, so it may run after the using block has closed the connection.
        /// </summary>
        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                var locTreeDb = new LocationTreeDb(conn);
                var locGetter = new WcfLocationGetter(conn);
                var currentLoc = locGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
                // Both conditions must hold to skip the picker. Having the permission at a
                // location that is not a valid home location still sends the user to the picker.
                if (locTreeDb.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.GroupsAdd) && currentLoc.LocationType.IsValidGeneralHomeLocation())
                {
                    CreateNewItem(Info.CurrentLocation.Id, null);
                    OnCreateNewResult.Invoke(true);
                }
                else
                {
                    // The picker is limited by GroupsAdd, so only locations where the employee may
                    // add groups are offered.
                    var overlayVm = new LocationTreePickerOverlayVM(Info, Permissions.GroupsAdd, GUIStrings.SelectHomeLocation, initialSelectedId: null, callback: (selection) =>
                    {
                        OnHomeLocationPicked(selection, OnCreateNewResult);
                    });
                    overlayVm.Launch();
                }
            }
        }
        
        public override bool CanAddRemoveSelectedItem()
        {
            // With no permissions loaded, adding and removing is refused.
            return mPermissions?[(int)Permissions.GroupsAdd] ?? false;
        }
        
        /// <summary>
        /// A null selection means the picker was cancelled. In that case the editor is marked
        /// unchanged and false is reported, so no new item is created.
        /// </summary>
        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                CreateNewItem(selection.Id);
                OnCreateNewResult.Invoke(true);
            }
            else
            {
                IsChanged = false;
                OnCreateNewResult.Invoke(false);
            }
            
        }

    } // end class GroupMainEditorVM
} // end namespace ToolControlGUI.Employees.Groups
