/*
 * Builds the context-menu view models for a set of hot link options that the user has selected,
 * keeping only the actions the current employee may perform. First it resolves each option's home
 * location where it is still -1, and loads the location type of location options, using one
 * database connection. Then it groups the options by home location, reads one permission matrix
 * per location, and copies the allowed options into a filtered list. That list is grouped by menu
 * group type, and each group becomes one or more top-level items or submenus, with further
 * database and service lookups for labels and eligibility. The status types loaded at the start
 * are shared by every later tool lookup, and the result always has at least one item.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using ToolControlGUI.Printer;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Has no state of its own; everything it uses comes in through the parameters of Convert and
    /// through database connections it opens and disposes itself.
    /// </summary>
    public static class HotLinkOptionToMenuItemConverter
    {
        /// <summary>
        /// The options are changed in place: SetHomeLocation is called on those whose home location
        /// is -1, and each LocationHotLinkOption gets its LocationType. selectedItemsCount only
        /// decides whether a count header is shown. info supplies the connection string, current
        /// employee, service access, GUI type, printers and field cache. When the GUI type does not
        /// support hot links, the only result is the no-options placeholder.
        /// </summary>
        public static List<HotLinkMenuItemVM> Convert(List<HotLinkOption> options, int selectedItemsCount, IDisplayManagerInfo info)
        {
            // This list is filled by every group branch below and by the local deactivate helper,
            // so the order in which items are added or inserted is the order the menu shows.
            var menuItems = new List<HotLinkMenuItemVM>();

            // Convert the list of HotLinkOption items into HotLinkMenuItemVMs ready for data binding
            if (info.GuiType.SupportsHotLinks())
            {
                // So that we can filter out the options a user does not have permission for, we group
                // the options by their home location and check the permissions at that location.

                // List of hot link options (each hot link option represents some group of item to perform the operation on)
                var goodHotLinks = new List<HotLinkOption>();

                // Loaded once on the first connection and then reused for every
                // WcfToolDisplayGetter and for the ClearStatus labels, which look up display names
                // by status id.
                List<WcfStatusType> statusTypes = null;
                // Deferred query; -1 marks an option whose home location is not known yet. It is
                // enumerated in the loop below, after the connection has been opened.
                var needsHomeLocationOptions = options.Where(o => o.HomeLocationId == -1);
                // This connection serves home-location resolution, location-type loading and
                // permission filtering. Each later menu branch opens and disposes its own
                // connection.
                using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    dbConnection.Open();

                    statusTypes = new WcfStatusTypeGetter(dbConnection).GetAll();

                    var pdb = new ProfileDb(dbConnection, false);
                    var wlUpdater = new WcfLocationGetter(dbConnection);
                    // Object types without a case here keep -1 and are dropped by the permission
                    // filter.
                    foreach (var needsHomeLocationOption in needsHomeLocationOptions)
                    {
                        switch (needsHomeLocationOption.ObjectType)
                        {
                            case HotLinkObjectTypes.Employee:
                                // When no employee has this Id the lookup yields null, so -1 is
                                // stored and the option is later filtered out. Groups and tools
                                // below follow the same rule.
                                needsHomeLocationOption.SetHomeLocation(new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1);
                                break;
                            case HotLinkObjectTypes.Group:
                                needsHomeLocationOption.SetHomeLocation(new WcfGroupGetter(dbConnection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationId ?? -1);
                                break;
                            case HotLinkObjectTypes.Location:
                                // A location option is its own home location, so the option's Id
                                // is used directly.
                                needsHomeLocationOption.SetHomeLocation(needsHomeLocationOption.Id);
                                break;
                            case HotLinkObjectTypes.Tool:
                                needsHomeLocationOption.SetHomeLocation(new WcfToolGetter(dbConnection).GetByPrimaryKey(needsHomeLocationOption.Id)?.HomeLocationID ?? -1);
                                break;
                            case HotLinkObjectTypes.PersonalTool:
                                WcfPersonalTool personalTool = null;
                                try
                                {
                                    // The personal tool is read through the service. If the call
                                    // throws, the error is logged and personalTool stays null.
                                    info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.HotLinkConverterPersonalToolHomeLocation, () =>
                                    {
                                        personalTool = info.ServiceInterface.GetPersonalTool(needsHomeLocationOption.Id);
                                    }, false, true);
                                }
                                catch (Exception e)
                                {
                                    Log.Write(Log.Type.Error, string.Format("Error pulling personal tool from service ... assume insufficient permission to exclude from list: {0}", e));
                                }

                                // With no personal tool the owner lookup runs with -1. When it
                                // finds no employee, the home location stays -1 and the permission
                                // filter drops the option.
                                var ownerId = personalTool?.OwnerId ?? -1;
                                needsHomeLocationOption.SetHomeLocation(new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(ownerId)?.HomeLocationId ?? -1);
                                break;
                            case HotLinkObjectTypes.MasterTool:
                                needsHomeLocationOption.SetHomeLocation(1); //Master tools should always get service caller location.
                                break;
                        }
                    }

                    // Runs before the permission filter because the Location case under Scrap,
                    // DeliverTo and CompleteProcess checks LocationType == WorkLocation.
                    foreach (var option in options)
                    {
                        switch (option)
                        {
                            case LocationHotLinkOption locationOption:
                                // A location that is not found defaults to OrgLocation, which is
                                // not WorkLocation, so that check fails for it.
                                locationOption.LocationType = wlUpdater.GetByPrimaryKey(option.Id)?.LocationType ?? LocationTypes.OrgLocation;
                                break;
                        }
                    }

                    // We group up based on the home location of each HotLinkOption
                    // so we can filter out options they don't have permission for and return the resulting
                    // filtered list.
                    foreach (var optionsByLocationId in options.GroupBy(o => o.HomeLocationId))
                    {
                        // Options whose home location could not be resolved are skipped as a whole
                        // group and never reach goodHotLinks.
                        if (optionsByLocationId.Key != -1)
                        {
                            // One permission query runs per distinct home location. For example,
                            // options at locations 7, 7 and 9 cause two queries. The matrix is a
                            // bool array indexed by the int value of a Permissions member.
                            var permMatrix = pdb.GetEmployeeCombinedPermissions(info.CurrentEmployee.Id, optionsByLocationId.Key);

                            foreach (var option in optionsByLocationId)
                            {
                                const int offlineClearToolStatus = 1152; // All statuses a user could possibly give a status type permissions for (this is a range of indexes in the permissions array)

                                switch (option.GroupMenuType)
                                {
                                    // Options in this group that are not
                                    // ClearToolStatusHotLinkOption are dropped. The index is the
                                    // range start plus StatusId minus 1: StatusId 1 reads index
                                    // 1152, and StatusId 4 reads index 1155.
                                    case HotLinkMenuGroupTypes.ClearStatus:
                                        // Only show the status types the user can actually clear
                                        if (option is ClearToolStatusHotLinkOption statusTypeOption && permMatrix[offlineClearToolStatus + statusTypeOption.StatusId - 1]) // Clear Tool Status
                                            goodHotLinks.Add(option);
                                        break;
                                    case HotLinkMenuGroupTypes.Scrap:
                                    case HotLinkMenuGroupTypes.DeliverTo:
                                    case HotLinkMenuGroupTypes.CompleteProcess:
                                        // Each object type needs its own update permission. Object
                                        // types without a case here, such as Group, are not added.
                                        switch (option.ObjectType)
                                        {
                                            case HotLinkObjectTypes.Employee:
                                                if (permMatrix[(int)Permissions.Update_employee])
                                                    goodHotLinks.Add(option);
                                                break;
                                            case HotLinkObjectTypes.MasterTool:
                                                if (permMatrix[(int)Permissions.Update_master_tool_update_master])
                                                    goodHotLinks.Add(option);
                                                break;
                                            case HotLinkObjectTypes.Tool:
                                                if (permMatrix[(int)Permissions.Update_tool])
                                                    goodHotLinks.Add(option);
                                                break;
                                            case HotLinkObjectTypes.Location:
                                                // The cast assumes that Location options are
                                                // LocationHotLinkOption instances, whose
                                                // LocationType was filled in above.
                                                if (permMatrix[(int)Permissions.Update_location_update] && ((LocationHotLinkOption)option).LocationType == LocationTypes.WorkLocation) // Only work locations are offered here
                                                    goodHotLinks.Add(option);
                                                break;
                                        }
                                        break;
                                    case HotLinkMenuGroupTypes.AddToGroup: // This group is used by multiple targets, but each target has separate permissions
                                        switch (option.ObjectType)
                                        {
                                            // Employees pass without a check here. The per-group
                                            // edit permission is applied later, when the list of
                                            // groups is built.
                                            case HotLinkObjectTypes.Employee:
                                                goodHotLinks.Add(option);
                                                break;
                                            case HotLinkObjectTypes.MasterTool:
                                                if (permMatrix[(int)Permissions.Update_master_tool_categories])
                                                    goodHotLinks.Add(option);
                                                break;
                                        }
                                        break;
                                    // No permission is required beyond having a resolved home
                                    // location.
                                    case HotLinkMenuGroupTypes.EmployeesAndGroups:
                                        goodHotLinks.Add(option);
                                        break;
                                    case HotLinkMenuGroupTypes.TransferHomeLocation: // Only for list of tools
                                        if (permMatrix[(int)Permissions.Update_tool_home_location])
                                            goodHotLinks.Add(option);
                                        break;
                                    // No permission is required here. Printer support is checked
                                    // when the menu item is built.
                                    case HotLinkMenuGroupTypes.PrintTag:
                                        goodHotLinks.Add(option);
                                        break;
                                    case HotLinkMenuGroupTypes.JumpLink:
                                        // Update_master_tool_update_master is only the default.
                                        // Object types without their own case (ToolMaintenance,
                                        // MasterTool) either set administration or fall back to
                                        // this permission.
                                        var p = Permissions.Update_master_tool_update_master;
                                        // When set, this bypasses the permission in p, so the
                                        // option is added even without that permission.
                                        var administration = false;
                                        switch (option.ObjectType)
                                        {
                                            case HotLinkObjectTypes.Employee:
                                                p = Permissions.Conditions_employee;
                                                break;
                                            case HotLinkObjectTypes.Group:
                                                p = Permissions.Conditions_group;
                                                break;
                                            case HotLinkObjectTypes.Location:
                                                p = Permissions.Conditions_location;
                                                break;
                                            case HotLinkObjectTypes.Tool:
                                                p = Permissions.Conditions_tool;
                                                break;
                                            case HotLinkObjectTypes.PersonalTool:
                                                p = Permissions.Conditions_tool;
                                                break;
                                            case HotLinkObjectTypes.ToolMaintenance:
                                                administration = true;
                                                break;
                                            case HotLinkObjectTypes.EmployeeSignature:
                                                // First the matrix for the option's home location is
                                                // tried. Otherwise the employee's owned-location
                                                // permission is checked separately at the
                                                // destination location and at the device, and either
                                                // one is enough.
                                                if (permMatrix[(int)Permissions.Update_location_update_owned])
                                                {
                                                    administration = true;
                                                }
                                                else if (option is EmployeeSignatureHotLinkOption el)
                                                {
                                                    administration = new LocationTreeDb(dbConnection).PermissionCheck(info.CurrentEmployee.Id, el.LocationDestId, Permissions.Update_location_update_owned)
                                                                     || new LocationTreeDb(dbConnection).PermissionCheck(info.CurrentEmployee.Id, el.DeviceId, Permissions.Update_location_update_owned); // Device location is checked too.
                                                }
                                                break;
                                            case HotLinkObjectTypes.MasterTool:
                                                administration = true;
                                                break;
                                        }

                                        // For example, a Group option passes only if
                                        // Conditions_group is true in the matrix, while MasterTool
                                        // and ToolMaintenance options always pass.
                                        if (administration || permMatrix[(int)p])
                                            goodHotLinks.Add(option);
                                        break;
                                }
                            }
                        }
                    }
                }

                // Show the items we have approved
                if (selectedItemsCount > 1)
                {
                    // A header such as "(3 …)" with the localized selected-items text. It has an
                    // empty submenu and is added before any group entries.
                    menuItems.Add(new HotLinkMenuItemVM(string.Format("({0} {1})", selectedItemsCount, GUIStrings.SelectedItems), new List<HotLinkMenuItemVM>(0)));
                }

                // LINQ GroupBy keeps the order in which each menu type first appears in
                // goodHotLinks, so groups are processed, and their items appended, in that order.
                foreach (var typeGroup in goodHotLinks.GroupBy(o => o.GroupMenuType))
                {
                    switch (typeGroup.Key)
                    {
                        case HotLinkMenuGroupTypes.JumpLink:
                            // Jump targets go into furtherItems and event-log entries into
                            // forensicItems. Each list becomes a submenu only when it ends up
                            // non-empty.
                            var furtherItems = new List<HotLinkMenuItemVM>();
                            var forensicItems = new List<HotLinkMenuItemVM>();
                            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                dbConnection.Open();
                                foreach (var jumpTarget in typeGroup)
                                {
                                    switch (jumpTarget.ObjectType)
                                    {
                                        // Targets whose record no longer exists add nothing. The
                                        // same applies to the group, location, tool and master
                                        // tool cases below.
                                        case HotLinkObjectTypes.Employee:
                                            var employee = new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(jumpTarget.Id);
                                            if (employee != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(employee.DisplayName, HotLinkTargetTypes.EmployeesTab, jumpTarget.Id, true));
                                                forensicItems.Add(new HotLinkMenuItemVM(employee.DisplayName, jumpTarget.Id, true, EventLogDataTypes.Employees));
                                            }
                                            break;

                                        case HotLinkObjectTypes.EmployeeSignature:
                                            if (jumpTarget is EmployeeSignatureHotLinkOption ownedLocationOption)
                                            {
                                                // This entry is built with a different constructor,
                                                // which takes no display text and passes the
                                                // signature's DeviceId. No forensic entry is added.
                                                furtherItems.Add(new HotLinkMenuItemVM(null, jumpTarget.Id, true, ownedLocationOption.DeviceId));
                                            }
                                            break;
                                        case HotLinkObjectTypes.Group:
                                            var group = new WcfGroupGetter(dbConnection).GetByPrimaryKey(jumpTarget.Id);
                                            if (group != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(group.DisplayName, HotLinkTargetTypes.GroupsTab, jumpTarget.Id, true));
                                                forensicItems.Add(new HotLinkMenuItemVM(group.DisplayName, jumpTarget.Id, true, EventLogDataTypes.Groups));
                                            }
                                            break;
                                        case HotLinkObjectTypes.Location:
                                            var location = new WcfLocationGetter(dbConnection).GetByPrimaryKey(jumpTarget.Id);
                                            if (location != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(location.DisplayName, HotLinkTargetTypes.LocationsTab, jumpTarget.Id, true));

                                                forensicItems.Add(new HotLinkMenuItemVM(location.DisplayName, jumpTarget.Id, true, EventLogDataTypes.Locations));

                                                // If device, we want to add a tool menu item.
                                                if (location.LocationType.IsDevice())
                                                {
                                                    // A device location whose device has no tool id gets
                                                    // only the location entries.
                                                    var deviceToolId = new WcfDeviceGetter(dbConnection).GetByInventoryLocationId(jumpTarget.Id)?.ToolId;
                                                    if (deviceToolId != null)
                                                    {
                                                        // The master tool of the device's tool supplies the
                                                        // id for both tool-tab entries. Its result is used
                                                        // without a null check.
                                                        var masterTool = new WcfMasterToolGetter(dbConnection, info.UserDefinedFieldCache).GetByToolId(deviceToolId.Value);
                                                        furtherItems.Add(new HotLinkMenuItemVM(location.DisplayName, HotLinkTargetTypes.ToolsTab, masterTool.Id, true));

                                                        // ALSO, add master tool item:
                                                        furtherItems.Add(new HotLinkMenuItemVM(masterTool.PartNumber, HotLinkTargetTypes.ToolsTabMaintenanceSubTab, masterTool.Id, true));

                                                        // ALSO, if the device has issued or managed out tools, let's add that.
                                                        var areasWithIssuedTools = new IssuedToolDb(dbConnection).GetCountOfIssuedAndManagedOutFromDevice(jumpTarget.Id);
                                                        // The issued and managed-out entry is added only
                                                        // when the device has at least one such tool.
                                                        if (areasWithIssuedTools > 0)
                                                        {
                                                            furtherItems.Add(new HotLinkMenuItemVM(location.DisplayName, HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut, jumpTarget.Id, true));
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        case HotLinkObjectTypes.Tool:
                                            var statusTypeList = statusTypes;
                                            var toolDisplay = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(jumpTarget.Id);
                                            if (toolDisplay != null)
                                            {
                                                // Both entries target the master tool's Id, not the
                                                // tool's Id: one opens the tools tab and the other
                                                // its maintenance subtab.
                                                furtherItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber, HotLinkTargetTypes.ToolsTab, toolDisplay.MasterTool.Id, true));
                                                furtherItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber, HotLinkTargetTypes.ToolsTabMaintenanceSubTab, toolDisplay.MasterTool.Id, true));

                                                // When the tool's device location is not found,
                                                // OrgLocation is used as the location type for the
                                                // forensics entry. A tool with no pocket passes
                                                // drawer -1.
                                                var locationType = new WcfLocationGetter(dbConnection).GetByPrimaryKey(toolDisplay.Tool.DeviceLocationID)?.LocationType ?? LocationTypes.OrgLocation;
                                                // The forensic entry, by contrast, carries the
                                                // tool's own ID together with its device location,
                                                // the location type and the drawer number.
                                                forensicItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber, toolDisplay.Tool.ID, true, toolDisplay.Tool.DeviceLocationID, locationType, toolDisplay.Pocket?.Drawer ?? -1));

                                                // For issued tools, the holder's entries are always
                                                // shown. The result of the permission check at the
                                                // holder's home location, or at the location itself,
                                                // is passed as the flag in place of the fixed true
                                                // used elsewhere.
                                                if (toolDisplay.IssuedTool != null)
                                                {
                                                    var lt = new LocationTreeDb(dbConnection);
                                                    if (toolDisplay.IssuedTool.Employee != null)
                                                    {
                                                        var allowJump = lt.PermissionCheck(info.CurrentEmployee.Id, toolDisplay.IssuedTool.Employee.HomeLocationId, Permissions.Conditions_employee);
                                                        furtherItems.Add(new HotLinkMenuItemVM(toolDisplay.IssuedTool.Employee.DisplayName, HotLinkTargetTypes.EmployeesTab, toolDisplay.IssuedTool.Employee.Id, allowJump));
                                                    }

                                                    if (toolDisplay.IssuedTool.Location != null)
                                                    {
                                                        var allowJump = lt.PermissionCheck(info.CurrentEmployee.Id, toolDisplay.IssuedTool.Location.Id, Permissions.Conditions_location);
                                                        furtherItems.Add(new HotLinkMenuItemVM(toolDisplay.IssuedTool.Location.DisplayName, HotLinkTargetTypes.LocationsTab, toolDisplay.IssuedTool.Location.Id, allowJump));
                                                    }
                                                }
                                                else if (!IssueBehaviorHelper.IsDurable(toolDisplay.MasterTool.IssueBehavior)) // Only show for non durable tools.
                                                {
                                                    // An unissued, non-durable tool gets a
                                                    // quantity-update entry. It is added straight to the
                                                    // top-level list, not to the jump submenu, with a
                                                    // flag based on Update_tool at the tool's home
                                                    // location.
                                                    var pr = new LocationTreeDb(dbConnection).PermissionCheck(info.CurrentEmployee.Id, toolDisplay.HomeLocation.Id, Permissions.Update_tool);
                                                    menuItems.Add(new HotLinkMenuItemVM(toolDisplay.MasterTool.PartNumber, HotLinkTargetTypes.ToolQuantityUpdate, toolDisplay.Tool.ID, pr));
                                                }
                                            }
                                            break;
                                        case HotLinkObjectTypes.MasterTool:
                                            var jumpMasterTool = new WcfMasterToolGetter(dbConnection, info.UserDefinedFieldCache).GetByPrimaryKey(jumpTarget.Id);
                                            if (jumpMasterTool != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(jumpMasterTool.PartNumber, HotLinkTargetTypes.ToolsTabMaintenanceSubTab, jumpTarget.Id, true));
                                            }
                                            break;
                                        case HotLinkObjectTypes.PersonalTool:
                                            WcfPersonalTool item = null;
                                            try
                                            {
                                                info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.HotLinkConverterGetPersonalTool, () =>
                                                {
                                                    // Service failures are logged and leave item null,
                                                    // so no entry is added.
                                                    item = info.ServiceInterface.GetPersonalTool(jumpTarget.Id);
                                                }, false, true);
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Write(Log.Type.Error, $"Error pulling personal tool from service: {e}");
                                            }

                                            if (item != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(item.Description + " - " + item.OwnerDisplayName, HotLinkTargetTypes.PersonalToolsOverlay, item.Id, true));
                                            }
                                            break;
                                        case HotLinkObjectTypes.ToolMaintenance:
                                            // The Id of a ToolMaintenance option is looked up as a
                                            // master tool, and the entry opens the tools tab for
                                            // it.
                                            var masterPersonalTool = new WcfMasterToolGetter(dbConnection, info.UserDefinedFieldCache).GetByPrimaryKey(jumpTarget.Id);
                                            if (masterPersonalTool != null)
                                            {
                                                furtherItems.Add(new HotLinkMenuItemVM(masterPersonalTool.PartNumber, HotLinkTargetTypes.ToolsTab, masterPersonalTool.Id, true));
                                            }
                                            break;
                                    }
                                }
                            }

                            if (!info.GuiType.SupportsHotLinkTabNavigation())
                            {
                                // Clients without tab navigation cannot perform tab jumps, so those items are removed.
                                furtherItems.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() == true); // True removes from output list - if it's a tab operation.
                                forensicItems.RemoveAll(j => j.CommandData?.NavigationOperation?.Type.IsTabTarget() == true); // True removes from output list - if it's a tab operation.
                            }

                            if (forensicItems.Count > 0)
                            {
                                // Both inserts go to index 0, and forensics is inserted first, so
                                // the final order is Jump To, then Forensics, then everything
                                // added earlier, including the count header.
                                menuItems.Insert(0, new HotLinkMenuItemVM(GUIStrings.Forensics, forensicItems));
                            }

                            if (furtherItems.Count > 0)
                            {
                                menuItems.Insert(0, new HotLinkMenuItemVM(GUIStrings.JumpTo, furtherItems));
                            }

                            break;
                        case HotLinkMenuGroupTypes.ClearStatus:
                            List<HotLinkMenuItemVM> clearStatusActions = new List<HotLinkMenuItemVM>();
                            // The as/Where pair drops any option that is not a
                            // ClearToolStatusHotLinkOption. The rest are grouped by StatusId, one
                            // submenu entry per status.
                            foreach (var statusTypeGroup in typeGroup.Select(x => x as ClearToolStatusHotLinkOption).Where(x => x != null).GroupBy(tg => tg.StatusId))
                            {
                                // The label is the status type's display name followed by the
                                // count. For example, three selected tools with status 5 produce
                                // "<name of status 5> (3)", and all three become targets of that
                                // one entry.
                                clearStatusActions.Add(new HotLinkMenuItemVM(
                                     $"{(statusTypes.First(st => st.Id == statusTypeGroup.Key)).DisplayName} ({statusTypeGroup.Count()})",
                                     HotLinkMenuGroupTypes.ClearStatus, statusTypeGroup.Key, statusTypeGroup.Cast<BaseObjectTarget>().ToList(), true));
                            }

                            // The parent item is added whenever this group exists, with the
                            // per-status entries as its submenu.
                            menuItems.Add(new HotLinkMenuItemVM($"{GUIStrings.Clear} {GUIStrings.Status}:", clearStatusActions));
                            break;
                        case HotLinkMenuGroupTypes.EmployeesAndGroups:
                            // A delivery request is only offered for a single employee.
                            if (typeGroup.Count() == 1)
                            {
                                // The single option's Id is looked up as an employee. When no
                                // employee has that key, nothing is added.
                                int employeeId = typeGroup.First().Id;

                                using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                {
                                    dbConnection.Open();
                                    WcfEmployee item = new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(employeeId);
                                    if (item != null)
                                    {
                                        menuItems.Add(new HotLinkMenuItemVM(item.DisplayName, HotLinkTargetTypes.IssuedToolCustodyTransferFromEmployee, item.Id, true));
                                    }
                                }
                            }
                            break;
                        case HotLinkMenuGroupTypes.DeliverTo:
                            // The group is split by object type. Only Tool and PersonalTool
                            // options are later passed on as delivery targets.
                            var normalTools = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.Tool).ToList();
                            var personalTools = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();

                            WcfToolDisplay deliverToolDisplay = null;
                            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                dbConnection.Open();

                                // Delivering is only offered when the installation has an active locker hub.
                                var hasDevices = new LocationDb(dbConnection, false).HasActiveLocationType(LocationTypes.LockerHub);

                                if (!hasDevices)
                                {
                                    // This break leaves the switch section, so the using block
                                    // disposes the connection and no Deliver item is added at all.
                                    break;
                                }

                                // Only the first Tool option is loaded, and that display is
                                // consulted only when the group holds exactly one option.
                                HotLinkOption firstOption = normalTools.FirstOrDefault();
                                if (firstOption != null)
                                {
                                    var statusTypeList = statusTypes;
                                    deliverToolDisplay = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(firstOption.Id);
                                }
                            }

                            // The count covers every option in the group, and it decides between
                            // the single-item label and the count label.
                            var deliverOfflineTools = typeGroup.Count();
                            string deliverToolsText;
                            if (deliverOfflineTools == 1) // Show the part number if one item only
                            {
                                if (normalTools.Count == 1)
                                {
                                    // A single tool is not offered for delivery if it is missing,
                                    // deactivated or durable. The break skips the item entirely.
                                    if (deliverToolDisplay == null || deliverToolDisplay.Tool.Deactivated || deliverToolDisplay.MasterTool.IssueBehavior == IssueBehavior.Durable)
                                        break;
                                    deliverToolsText = GUIStrings.Deliver + " " + deliverToolDisplay.MasterTool.PartNumber;
                                }
                                else // personal tools
                                {
                                    // When the single option is not a Tool, it is read as a
                                    // personal tool through the service. A failure leaves item
                                    // null, and the break then skips the item.
                                    WcfPersonalTool item = null;
                                    try
                                    {
                                        info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.HotLinkConverterGetPersonalTool, () =>
                                        {
                                            item = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
                                        }, false, true);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Write(Log.Type.Error, $"Error pulling personal tool from service: {e}");
                                    }

                                    if (item == null)
                                        break;

                                    deliverToolsText = GUIStrings.DeliverPersonalTool + " " + item.PartNumber;
                                }
                            }
                            else
                            {
                                // For example, three options give "Deliver: (3 …)" with the
                                // localized word for tools.
                                deliverToolsText = $"{GUIStrings.Deliver}: ({deliverOfflineTools} {GUIStrings.Tools})";
                            }

                            var combinedOptions = new List<BaseObjectTarget>();
                            combinedOptions.AddRange(normalTools);
                            combinedOptions.AddRange(personalTools);
                            // Without a service interface, the label gets an offline suffix, and
                            // the item's final flag is false instead of true.
                            if (info.ServiceInterface == null)
                            {
                                deliverToolsText += $" ({GUIStrings.Offline})";
                            }
                            menuItems.Add(new HotLinkMenuItemVM(deliverToolsText, HotLinkMenuGroupTypes.DeliverTo, -1, combinedOptions, info.ServiceInterface != null));

                            break;
                        case HotLinkMenuGroupTypes.CompleteProcess:
                            var ctNormalTools = typeGroup.Where(t => t.ObjectType == HotLinkObjectTypes.Tool).ToList();
                            var ctPersonalTools = typeGroup.Where(pt => pt.ObjectType == HotLinkObjectTypes.PersonalTool).ToList();

                            WcfToolDisplay ctToolDisplay = null;
                            List<WcfToolStatus> status = null;
                            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                            {
                                dbConnection.Open();
                                // As with delivery, only the first Tool option is loaded, together
                                // with its status rows, for the single-item checks.
                                HotLinkOption firstOption = ctNormalTools.FirstOrDefault();
                                if (firstOption != null)
                                {
                                    var statusTypeList = statusTypes;
                                    ctToolDisplay = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(firstOption.Id);
                                    status = new WcfToolStatusGetter(dbConnection).FilterByToolId(firstOption.Id);
                                }
                            }

                            var ctOfflineTools = typeGroup.Count();
                            string ctToolsText;
                            if (ctOfflineTools == 1) // Show the part number if one item only
                            {
                                if (ctNormalTools.Count == 1)
                                {
                                    if (ctToolDisplay == null || ctToolDisplay.Tool.Deactivated)
                                        break;

                                    // We will not show this menu item if this tool is not in a process.
                                    if (status?.FirstOrDefault(ts => ((ToolStatuses)ts.StatusID).IsToolProcessStatus()) == null)
                                        break;

                                    ctToolsText = GUIStrings.Complete + ": " + GUIStrings.Process + " " + ctToolDisplay.MasterTool.PartNumber;
                                }
                                else // personal tools
                                {
                                    WcfPersonalTool item = null;
                                    try
                                    {
                                        info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.HotLinkConverterGetPersonalTool, () =>
                                        {
                                            item = info.ServiceInterface.GetPersonalTool(typeGroup.First().Id);
                                        }, false, true);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Write(Log.Type.Error, $"Error pulling personal tool from service: {e}");
                                    }

                                    if (item == null)
                                        break;

                                    ctToolsText = GUIStrings.Complete + ": " + GUIStrings.Process + " " + item.PartNumber;
                                }
                            }
                            else
                            {
                                // For example, four options give "Complete: Process (4 …)". No
                                // process-status check is made when several options are selected.
                                ctToolsText = $"{GUIStrings.Complete}: {GUIStrings.Process} ({ctOfflineTools} {GUIStrings.Tools})";
                            }

                            var ctCombinedOptions = new List<BaseObjectTarget>();
                            ctCombinedOptions.AddRange(ctNormalTools);
                            ctCombinedOptions.AddRange(ctPersonalTools);
                            // The offline rule matches delivery: a suffixed label and a false flag
                            // when there is no service interface.
                            if (info.ServiceInterface == null)
                            {
                                ctToolsText += $" ({GUIStrings.Offline})";
                            }
                            menuItems.Add(new HotLinkMenuItemVM(ctToolsText, HotLinkMenuGroupTypes.CompleteProcess, -1, ctCombinedOptions, info.ServiceInterface != null));

                            break;
                        case HotLinkMenuGroupTypes.TransferHomeLocation:
                            string hlText;
                            int hlOptionsCount = typeGroup.Count();
                            // A single option is checked against its tool record, while several
                            // options get a count label without any per-tool checks.
                            if (hlOptionsCount == 1)
                            {
                                hlText = null;
                                using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                {
                                    dbConnection.Open();
                                    var statusTypeList = statusTypes;
                                    WcfToolDisplay tool = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(typeGroup.First().Id);
                                    if (tool != null)
                                    {
                                        // Only a top-level tool, one with no ParentToolID, that is
                                        // not durable gets a label. A tool that is not found also
                                        // leaves hlText null.
                                        if (tool.Tool.ParentToolID == null && tool.MasterTool.IssueBehavior != IssueBehavior.Durable)
                                        {
                                            hlText = GUIStrings.ChangeHomeLocation + " " + tool.MasterTool.PartNumber;
                                        }
                                    }
                                }

                                // Child tools and durable tools get no option.
                                if (hlText == null)
                                    break;
                            }
                            else
                            {
                                hlText = $"{GUIStrings.ChangeHomeLocation}: ({hlOptionsCount} {GUIStrings.Tools})";
                            }

                            // All options in the group are passed as targets of the one
                            // home-location item.
                            menuItems.Add(new HotLinkMenuItemVM(hlText, HotLinkMenuGroupTypes.TransferHomeLocation, -1, typeGroup.Cast<BaseObjectTarget>().ToList(), true));
                            break;
                        case HotLinkMenuGroupTypes.PrintTag:
                            // When printing is not supported for the configured printers, no print
                            // item is added.
                            if (BarcodeLabelMaker.IsPrintSupported(info.Printers, out string unsupportedMessage))
                            {
                                // A single tool gets its own print item, several tools get one print item for all.
                                if (typeGroup.Count() == 1)
                                {
                                    using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                    {
                                        dbConnection.Open();
                                        var statusTypeList = statusTypes;
                                        // For a single option, the tool display is loaded and the
                                        // item is built by MassToolPrintTagsVM. A null result adds
                                        // nothing.
                                        WcfToolDisplay testHLTargetGroup = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(typeGroup.First().Id);
                                        var printVM = MassToolPrintTagsVM.GetHotLinkMenuItem(testHLTargetGroup.Tool, testHLTargetGroup.MasterTool);
                                        if (printVM != null)
                                        {
                                            menuItems.Add(printVM);
                                        }
                                    }
                                }
                                else
                                {
                                    // Several options become a single print item whose targets are
                                    // the whole group.
                                    menuItems.Add(MassToolPrintTagsVM.GetHotLinkMenuItem(typeGroup.ToList()));
                                }
                            }
                            break;
                        case HotLinkMenuGroupTypes.Scrap:
                            // Each object type in the group gets its own deactivate item, built by
                            // the local function below with a type-specific name lookup.
                            foreach (var objectTypeGroup in typeGroup.GroupBy(hl => hl.ObjectType))
                            {
                                switch (objectTypeGroup.Key)
                                {
                                    case HotLinkObjectTypes.Tool:
                                        DoAddRemoveFromCategoryMenu(objectTypeGroup, (dbConnection, id) =>
                                        {
                                            var statusTypeList = statusTypes;
                                            var toolDisplay = new WcfToolDisplayGetter(dbConnection, info.UserDefinedFieldCache, statusTypeList).GetByPrimaryKey(id);
                                            // A tool is offered for deactivation only if it
                                            // exists, is active, has no pocket and is not durable.
                                            // Otherwise the lookup returns null and no item is
                                            // added for a single selection.
                                            if (toolDisplay != null && !toolDisplay.Tool.Deactivated && toolDisplay.Pocket == null
                                                                    && toolDisplay.MasterTool.IssueBehavior != IssueBehavior.Durable)
                                            {
                                                return toolDisplay.MasterTool.PartNumber;
                                            }
                                            return null;
                                        }, GUIStrings.Tools);
                                        break;
                                    case HotLinkObjectTypes.MasterTool:
                                        DoAddRemoveFromCategoryMenu(objectTypeGroup, (dbConnection, id) =>
                                        {
                                            var masterTool = new WcfMasterToolGetter(dbConnection, info.UserDefinedFieldCache).GetByPrimaryKey(id);
                                            if (masterTool != null && !masterTool.Deactivated
                                                                   && masterTool.IssueBehavior != IssueBehavior.Durable)
                                            {
                                                return masterTool.DisplayName;
                                            }
                                            return null;
                                        }, GUIStrings.MasterTools);
                                        break;
                                    case HotLinkObjectTypes.Employee:
                                        DoAddRemoveFromCategoryMenu(objectTypeGroup, (dbConnection, id) =>
                                        {
                                            var employee = new WcfEmployeeGetter(dbConnection).GetByPrimaryKey(id);
                                            if (employee != null && !employee.Deactivated)
                                            {
                                                return employee.DisplayName;
                                            }
                                            return null;
                                        }, GUIStrings.Employees);
                                        break;
                                    case HotLinkObjectTypes.Location:
                                        DoAddRemoveFromCategoryMenu(objectTypeGroup, (dbConnection, id) =>
                                        {
                                            var location = new WcfLocationGetter(dbConnection).GetByPrimaryKey(id);
                                            if (location != null && !location.Deactivated)
                                            {
                                                return location.DisplayName;
                                            }
                                            return null;
                                        }, GUIStrings.Locations);
                                        break;
                                    default:
                                        // Unsupported object types are logged and add no item.
                                        Log.Write(Log.Type.Error, $"Not Supported: {objectTypeGroup.Key}");
                                        break;
                                }

                                // Helper that creates the deactivate menu item for a group of targets of one object type.
                                void DoAddRemoveFromCategoryMenu(IGrouping<HotLinkObjectTypes, HotLinkOption> targets, Func<DbConnection, int, string> displayNameGetter, string objectName)
                                {
                                    // Count is an int? here. A null grouping gives null, and null
                                    // > 0 is false, so nothing is added.
                                    var items = targets?.Count();

                                    if (items > 0)
                                    {
                                        string deactivateText;
                                        if (items == 1)
                                        {
                                            using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                            {
                                                dbConnection.Open();
                                                // For a single target, the delegate runs on a fresh
                                                // connection. A null name logs the target and
                                                // returns without adding an item.
                                                var displayName = displayNameGetter(dbConnection, targets.First().Id);
                                                if (displayName != null)
                                                {
                                                    deactivateText = GUIStrings.Deactivate + " " + displayName;
                                                }
                                                else
                                                {
                                                    Log.Write(Log.Type.Error, "Target item not found: " + targets.First().LogInfo());
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For example, two employees give "Deactivate: (2 …)"
                                            // with the localized plural that was passed in.
                                            deactivateText = $"{GUIStrings.Deactivate}: ({items} {objectName})";
                                        }

                                        // All targets of this object type go into the one item.
                                        menuItems.Add(new HotLinkMenuItemVM(deactivateText, HotLinkMenuGroupTypes.Scrap, -1, targets.Cast<BaseObjectTarget>().ToList(), true));
                                    }
                                }
                            }

                            break;
                        case HotLinkMenuGroupTypes.AddToGroup:
                            foreach (var objectTypeGroup in typeGroup.GroupBy(hl => hl.ObjectType))
                            {
                                var chwMenu = new List<HotLinkMenuItemVM>();
                                // Only the options of this object type are passed as targets for
                                // the chosen group or category.
                                var categoryTargets = objectTypeGroup.Cast<BaseObjectTarget>().ToList();

                                switch (objectTypeGroup.Key)
                                {
                                    case HotLinkObjectTypes.Employee:
                                        using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                        {
                                            dbConnection.Open();
                                            var pdb = new LocationTreeDb(dbConnection);

                                            // Active groups are grouped by home location, so the
                                            // edit permission is checked once per location. Groups
                                            // at locations the employee may not edit are left out.
                                            foreach (var g in new WcfGroupGetter(dbConnection).GetAll().Where(wg => !wg.Deactivated).GroupBy(x => x.HomeLocationId))
                                            {
                                                // Make sure you're allowed to edit the groups at this location
                                                if (pdb.PermissionCheck(info.CurrentEmployee.Id, g.Key, Permissions.Group_edit_limited__edit))
                                                {
                                                    foreach (var vm in g)
                                                    {
                                                        // Each allowed group becomes a submenu entry that
                                                        // carries the same list of selected employees as its
                                                        // targets.
                                                        chwMenu.Add(new HotLinkMenuItemVM(vm.Name, HotLinkMenuGroupTypes.AddToGroup, vm.Id, categoryTargets, true));
                                                    }
                                                }
                                            }
                                        }

                                        // The parent is added even when no group passes the check,
                                        // which gives an empty submenu.
                                        menuItems.Add(new HotLinkMenuItemVM(GUIStrings.AddToGroup, chwMenu));

                                        break;
                                    case HotLinkObjectTypes.MasterTool:
                                        using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
                                        {
                                            dbConnection.Open();
                                            // Every category is offered, with no deactivation or
                                            // permission filter.
                                            foreach (var g in new WcfCategoryGetter(dbConnection).GetAll())
                                            {
                                                chwMenu.Add(new HotLinkMenuItemVM(g.Name, HotLinkMenuGroupTypes.AddToGroup, g.Id, categoryTargets, true));
                                            }
                                        }

                                        menuItems.Add(new HotLinkMenuItemVM(GUIStrings.AddToCategory, chwMenu));

                                        break;
                                }
                            }
                            break;
                    }
                }
            }

            // Reached with an empty list when hot links are unsupported, or when no option
            // survived filtering and eligibility checks. The placeholder keeps the menu from being
            // empty.
            if (menuItems.Count == 0)
            {
                menuItems.Add(new HotLinkMenuItemVM($"({GUIStrings.NoOptions})", new List<HotLinkMenuItemVM>(0)));
            }

            return menuItems;
        }
    }
}
