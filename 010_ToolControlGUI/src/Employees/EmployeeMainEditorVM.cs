/*
 * Coordinates the employee editing screen: the constructor builds the info, id card, locations,
 * groups, subscriptions, certifications and attachments editors and registers each with the base
 * editor. Saving gathers their pending data into one WcfEmployeeUpdate, handed to an
 * EmployeeGuiUpdater with any new image path, while delete and restore send only the employee with
 * its Deactivated flag set. A new employee needs a home location: the current one when the user
 * manages it and its type is a valid home location, otherwise one chosen in a picker overlay. A
 * custody transfer command opens a bulk transfer dialog for this employee, with its permission
 * result cached per logged-in employee.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.Employees.Certifications;
using ToolControlGUI.Locations;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.FileManagement.Attachments;
using ToolControlGUI.Subscriptions;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeMainEditorVM : AbstractMainEditorVM
    {
        #region Constructor

        bool mCurrentEmployeeCanCustodyTransfer;
        /// <summary>
        /// Id of the logged-in employee whose custody-transfer permission is cached in the field
        /// above; -1 forces the first check, and a different logged-in employee forces a new one.
        /// </summary>
        int mCurrentEmployeeCustodyTransferPermissionChecked = -1;

        public EmployeeMainEditorVM(IDisplayManagerInfo info) : base(info, 0, true)
        {
            InfoEditor = new EmployeeInfoEditorVM(info);
            AddChildEditor(InfoEditor);

            IdCard = new EmployeeIdCardVM(info);
            AddChildEditor(IdCard);

            LocationsEditor = new EmployeeLocationsVM(info);
            AddChildEditor(LocationsEditor);

            GroupsEditor = new EmployeeGroupsVM(info);
            AddChildEditor(GroupsEditor);

            SubscriptionsEditor = new EmployeeSubscriptionsVM(info);
            AddChildEditor(SubscriptionsEditor);

            CertificationsEditor = new EmployeeCertificationsEditorVM(info);
            AddChildEditor(CertificationsEditor);

            AttachmentsVM = new AttachmentsVM(info, WcfAttachmentInfoTransferRequest.ObjectTypes.Employee, false);
            AddChildEditor(AttachmentsVM);

            // Availability and action both route to the private custody transfer methods at the
            // end of the class.
            CustodyTransferIssuedToolsCommand = new AdvancedCommand(
                Info.ErrorHandlerFactory, ConditionLocations.TransferToolCustody, HandlerType.DisplayOverlay_UI)
            {
                CanExecuteDelegate = (x) => CustodyTransferIssuedToolsCommandCanExecute(),
                ExecuteDelegate = (x) => CustodyTransferIssuedToolsCommandExecute()
            };
        }

        #endregion

        #region Member Methods - public

        /// <inheritdoc />
        public override void Dispose()
        {
            IdCard?.Dispose();
            base.Dispose();
        }

        public override void GetUpdate(Action<IGuiUpdaterManager> callback)
        {
            // Locations, groups and certifications use null-conditional calls, so a missing editor
            // would leave that part null instead of throwing; certifications are materialized into
            // a list.
            WcfEmployeeUpdate empUpdate = new WcfEmployeeUpdate()
            {
                Employee = InfoEditor.Employee,
                EmployeeAccess = InfoEditor.GetEmployeeAccessUpdate(),
                EmployeePin = InfoEditor.GetEmployeePinUpdate(),

                LocationProfiles = LocationsEditor?.GetUpdateData(),
                Groups = GroupsEditor?.GetUpdateData(),
                Certifications = CertificationsEditor?.GetUpdate()?.ToList()
            };

            // The info editor's new image path travels with the same save, so a picture chosen in
            // the editor is sent together with the employee data.
            callback(new EmployeeGuiUpdater(empUpdate, InfoEditor.NewImageFilePath));
        }

        public override IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            // Only the employee is sent; access, locations and groups are set to null explicitly,
            // and pin and certifications are left unset.
            WcfEmployeeUpdate empUpdate = new WcfEmployeeUpdate();
            empUpdate.Employee = InfoEditor.Employee;
            empUpdate.EmployeeAccess = null;
            empUpdate.LocationProfiles = null;
            empUpdate.Groups = null;
            // Deactivated is the inverse of restore: restore true reactivates, false deactivates.
            // This writes onto the same employee object the info editor holds.
            empUpdate.Employee.Deactivated = !restore;

            // The image path is null, so no picture is sent with a delete or restore.
            IGuiUpdaterManager updater = new EmployeeGuiUpdater(empUpdate, null);


            return updater;
        }

        #endregion

        #region Properties - public

        public EmployeeInfoEditorVM InfoEditor { get; }

        public EmployeeIdCardVM IdCard { get; }

        #endregion

        #region Member Methods - private or protected

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            // Any selection that is not a WcfEmployee yields -1; otherwise the employee's home
            // location is the location used for the new selection.
            WcfEmployee emp = newSelection as WcfEmployee;
            if (emp == null)
                return -1;
            return emp.HomeLocationId;
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString)) 
            { 
                conn.Open();
                LocationTreeDb locDb = new LocationTreeDb(conn);
                WcfLocationGetter lGetter = new WcfLocationGetter(conn);
                var currLoc = lGetter.GetByPrimaryKey(Info.CurrentLocation.Id);
                // Both conditions must hold; a manager at a location whose type is not a valid
                // home location still gets the picker below.
                if (locDb.PermissionCheck(Info.CurrentEmployee.Id, Info.CurrentLocation.Id, Permissions.Manager) && currLoc.LocationType.IsValidGeneralHomeLocation())
                {
                    CreateNewItem(Info.CurrentLocation.Id, null);
                    OnCreateNewResult(true);
                }
                else
                {
                    // The picker only offers locations where the user has Manager permission;
                    // OnCreateNewResult is reported later through OnHomeLocationPicked, not here.
                    new LocationTreePickerOverlayVM(Info, Permissions.Manager, GUIStrings.SelectHomeLocation, null, 
                        (selection) => OnHomeLocationPicked(selection, OnCreateNewResult)).Launch();
                }
            }
        }

        public override bool CanAddRemoveSelectedItem()
        {
            // Users cannot add or remove themselves: when the selected id equals the logged-in
            // employee's id the answer is false even for a manager, and it is also false before
            // permissions are loaded.
            if (mPermissions != null && mSelectedId != Info.CurrentEmployee?.Id)
                return mPermissions[(int)Permissions.Manager];
            return false;
        }

        private void OnHomeLocationPicked(LocationTreeDisplay selection, Action<bool> OnCreateNewResult)
        {
            if (selection != null)
            {
                CreateNewItem(selection.Id, null);
                OnCreateNewResult(true);
            }
            else
            {
                // A cancelled picker clears IsChanged before reporting false, so no pending-change
                // state remains from the abandoned creation.
                IsChanged = false;
                OnCreateNewResult(false);
            }  
        }

        #endregion

        #region IAbstractEmployeeEditorVM Members

        public EmployeeLocationsVM LocationsEditor { get; }

        public EmployeeGroupsVM GroupsEditor { get; }

        public EmployeeSubscriptionsVM SubscriptionsEditor { get; }

        public AttachmentsVM AttachmentsVM { get; }

        public EmployeeCertificationsEditorVM CertificationsEditor { get; }

        public ICommand CustodyTransferIssuedToolsCommand { get; }

        /// <summary>
        /// Can only execute if in edit mode and user has permission.
        /// </summary>
        private bool CustodyTransferIssuedToolsCommandCanExecute()
        {
            // An unsaved employee cannot receive tools.
            if (IsNew)
                return false;
            // check permissions
            if (mCurrentEmployeeCustodyTransferPermissionChecked != Info.CurrentEmployee.Id)
            {
                using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    // The check takes no location id and combines the Manager, PullingStation,
                    // StorageLocation and UserTools flags; the result is reused until the
                    // logged-in employee changes, so repeated CanExecute queries do not each open
                    // a connection.
                    mCurrentEmployeeCanCustodyTransfer = new LocationTreeDb(conn).PermissionCheck(Info.CurrentEmployee.Id, Permissions.Manager | Permissions.PullingStation | Permissions.StorageLocation | Permissions.UserTools);
                    mCurrentEmployeeCustodyTransferPermissionChecked = Info.CurrentEmployee.Id;
                }
            }
            return mCurrentEmployeeCanCustodyTransfer;
        }

        /// <summary>
        /// Show a tool transfer dialog for transfering tools to this employee.
        /// </summary>
        private void CustodyTransferIssuedToolsCommandExecute()
        {
            //If this is a device, default to inventory.
            int defaultLocationTypeId = -1;
            if (Info.GuiType.IsInDevicesTable())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    WcfDeviceGetter tabletGetter = new WcfDeviceGetter(conn);
                    WcfDevice tablet = tabletGetter.GetForCurrentDevice();
                    // If no device record is found, the value stays -1.
                    defaultLocationTypeId = tablet?.InventoryLocationId ?? defaultLocationTypeId;
                }
            }

            // The inventory location id, or -1, is passed as localDeviceId.
            var vm = new CustodyBulkTransferVM(Info, finishedCallback: null, localDeviceId: defaultLocationTypeId);
            vm.Launch();

            // The dialog is launched first and then given this employee as the custody target.
            vm.TransferCustody(InfoEditor.Employee);
        }

        #endregion
    }
}
