/*
 * Manages the admin employee list. The base display manager gets an employee editor, three filter
 * choices (name, customer id, badge search) and the employee update event. This class supplies the
 * loading and permission rules, the list filter, badge lookup and import. Only employees whose
 * home location the current employee may display are loaded. Picking badge search opens a scan
 * request instead of text filtering, and a location update reloads the selected employee when its
 * home location changed.
 */
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace ToolControlGUI.Employees
{
    public class EmployeesManager : BaseDisplayManager
    {
        public EmployeesManager(IDisplayManagerInfo info) : base(info, new AdminDisplayManagerConfig()
        {
            DetailsControl = new EmployeeMainEditorVM(info),
            FilterChoices = new List<string>()
            {
                GUIStrings.Name,
                GUIStrings.CustomerId,
                GUIStrings.BadgeSearch
            },
            ObjectUpdateEvent = info.EventManager.GetEvent<EmployeeUpdateEvent>(),
            AddPermission = Permissions.AddEmployees
        }, ConditionLocations.AdminClient_OnToolEvent_May_be_outdated,
            ConditionLocations.AdminClient_BaseDisplayManager_DeleteCommand_DbValidationErrors,
            ConditionLocations.AdminClient_BaseDisplayManager_DeleteCommand_DbValidationErrors_DeleteFail,
            ConditionLocations.AdminClient_BaseDisplayManager_DeleteCommand_DbVisibilityCheck,
            ConditionLocations.AdminClient_MultiFilterControlVM_BuildQuery_FormatException,
            ConditionLocations.AdminClient_MultiFilterControlVM_BuildQuery_FormatIgnored_InvalidData,
            ConditionLocations.AdminClient_BaseDisplayManager_DeleteCommand_CanExecuteRecordStatusCheck,
            true)
        {
            // Every refresh of the list goes through EmployeeListViewFilter from here on.
            ScreenObjectCollectionView.Filter = EmployeeListViewFilter;
         var temp = mInfo.EventManager.GetEvent<LocationUpdateEvent>();
         // Subscribed on a background thread, so OnLocationUpdated runs off the UI thread. Dispose
         // unsubscribes it.
         temp.Subscribe(OnLocationUpdated, ThreadOption.BackgroundThread, true);
        }

        private void OnLocationUpdated(int locationId)
        {
            // Only a change to the selected employee's home location matters. With no selection,
            // or with a different location, nothing happens.
            if (SelectedScreenObject is not WcfEmployee selectedEmp || selectedEmp.HomeLocationId != locationId)
            {
                return;
            }
            
            Common.Log.Write("Employee home location updated, triggering update");
            OnItemUpdated(selectedEmp.Id);
        }

        public override void Dispose()
        {
            var tempEvent = mInfo.EventManager.GetEvent<LocationUpdateEvent>();
            tempEvent.Unsubscribe(OnLocationUpdated);
            base.Dispose();
        }

        private bool EmployeeListViewFilter(object item)
        {
            var emp = item as WcfEmployee;
            // Active and deactivated employees are never shown together. With ShowDeactivated true
            // only deactivated ones pass, and with false only active ones.
            if (emp == null || emp.Deactivated != ShowDeactivated)
            {
                return false;
            }
            // With the text filter active, the selected choice decides which field is matched.
            // Badge search or any other index matches nothing, and an empty customer id never
            // matches the customer-id choice.
            if (mMultiFilter?.IsActive == true)
            {
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Name))
                    return mMultiFilter.IsMatch(emp.DisplayName);
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId))
                    return !string.IsNullOrEmpty(emp.CustomerId) && mMultiFilter.IsMatch(emp.CustomerId);
                return false;
            }

            return true;
        }
        protected override List<IScreenObject> GetAllVisibleToCurrentEmployee(DbConnection dbConnection)
        {
            return GetAllEmployeesVisibleToCurrentEmployee(mInfo).Cast<IScreenObject>().ToList();
        }

        /// <summary>
        /// Loads the employees for the current location and keeps each home-location group only if
        /// the current employee has DisplayEmployees there. The check therefore runs once per home
        /// location, not once per employee: home locations 4, 4, 7 give two checks, and a failure
        /// at 7 keeps only the two from 4. It returns an empty list when there is no current
        /// location.
        /// </summary>
        public static List<WcfEmployee> GetAllEmployeesVisibleToCurrentEmployee(IDisplayManagerInfo info)
        {
            var employees = new List<WcfEmployee>();
            if (info.CurrentLocation != null)
            {
                using (var conn = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    var empDb = new EmployeeDb(conn, false);
                    var treeDb = new LocationTreeDb(conn);

                    var empGrp = empDb.GetEmployeesForLocation(info.CurrentLocation.Id).GroupBy(x => x.HomeLocationId);
                    foreach (var pair in empGrp)
                    {
                        if (treeDb.PermissionCheck(info.CurrentEmployee.Id, pair.Key, Permissions.DisplayEmployees))
                        {
                            employees.AddRange(pair);
                        }
                    }
                }
            }

            return employees;
        }

        /// <summary>
        /// The employee is loaded by id first to learn its home location for the permission check,
        /// then loaded again for the current location. The result is null when there is no current
        /// employee or location, no such employee, or no permission.
        /// </summary>
        protected override IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var empDb = new EmployeeDb(dbConnection, false);
            var emp = empDb.GetById(itemId);
            var treeDb = new LocationTreeDb(dbConnection);
            if (mInfo.CurrentEmployee != null && mInfo.CurrentLocation != null && emp != null &&
                treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, emp.HomeLocationId, Permissions.DisplayEmployees))
            {
                return empDb.GetEmployeeForLocation(emp.Id, mInfo.CurrentLocation.Id);
            }

            return null;
        }

        protected override void FilterChoiceIndexChanged(int newIndex)
        {
            var badgeSearchIndex = FilterDropDownChoices.IndexOf(GUIStrings.BadgeSearch);
            // Choosing badge search opens a scan request and clears the filter text and selection
            // without calling the base handler. OnBadgeScanReceived later switches the choice back
            // to name.
            if (newIndex == badgeSearchIndex)
            {
                var newForm = new UserScanRequestVM(GUIStrings.ScanBadge, OnBadgeScanReceived, mInfo);
                newForm.Launch();
                FilterText = string.Empty;
                SelectedScreenObject = null;
            }
            else
                base.FilterChoiceIndexChanged(newIndex);
        }

        private void OnBadgeScanReceived(string badge)
        {
            // A null badge skips the lookup. In either case the filter choice is set back to name
            // afterwards, leaving badge search.
            if (badge != null)
            {
                Common.Log.Write("Received badge scan");
                int? empId;
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    empId = new EmployeeDb(conn, false).GetByBadge(badge)?.Id;
                }
                
                if (empId.HasValue)
                {
                    // Only employees already in the loaded list can be selected. One found in the
                    // database but not listed leaves the selection null, and no message is shown.
                    SelectedScreenObject = CollectionItems.FirstOrDefault(item => item.Id == empId.Value);
                }
                else
                {
                    SelectedScreenObject = null;
                    var overlayVm = new MessageOverlayVM(GUIStrings.SearchNoMatch, mInfo);
                    overlayVm.Launch();
                }
            }

            SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.Name);
        }

        protected override bool CanExecuteImport()
        {
            // Import needs no unsaved editor changes; a null editor also blocks it, since null ==
            // false is false. Active employees must be shown, and the GUI type must support
            // spreadsheet import.
            return DetailsControl?.IsChanged == false && !ShowDeactivated && mInfo.GuiType.SupportsEmployeeSpreadsheetImport();
        }

        protected override void ExecuteImport()
        {
            // The current location becomes the home location of every imported employee and the
            // location for the importer's permission check.
            new EmployeeImporter(mInfo, mInfo.CurrentLocation.Id).StartImportProcessWithPermissionsCheck();
        }
    }
}
