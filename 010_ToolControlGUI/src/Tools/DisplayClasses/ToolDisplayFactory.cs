/*
 * Builds ToolDisplay view objects and picks the concrete subclass from the master tool's issue
 * behavior. The first overload is the one place where that choice is made. The WcfToolDisplay
 * overload and the drop-off factory copy a transfer object's fields into constructor arguments and
 * wrap its status records, maintenance records and issued tool in display wrappers.
 * CreateNewToolDisplay opens its own connection and loads the master tool, default tool, home
 * location and that location's device ancestor. It then goes through the main factory with an
 * empty status list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public static class ToolDisplayFactory
    {
        public static ToolDisplay CreateToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
            IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
            IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
            string kitParent = null, WcfPocket pocket = null, WcfCompartment compartment = null, List<int> assignedEmployeeIds = null)
        {
            // The issue behavior alone picks the subclass; the status type passed in does not
            // affect that choice.
            switch (masterTool.IssueBehavior)
            {
                case IssueBehavior.Consumable:
                    return new ConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, compartment, assignedEmployeeIds);

                // Durable and device tools share one view; they are the only kinds besides kits
                // that take a pocket.
                case IssueBehavior.Durable:
                case IssueBehavior.Device:
                    return new DurableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, 
                        toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment, assignedEmployeeIds);

                // Kits get ToolParentDisplay, whose constructor marks the display as a kit.
                case IssueBehavior.Kit:
                    return new ToolParentDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, 
                        toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, 
                        pocket, compartment, assignedEmployeeIds);

                case IssueBehavior.ReturnableConsumable:
                    return new ReturnableConsumableDisplay(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType,
                        toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, compartment, assignedEmployeeIds);

                // Any issue behavior without a case here throws, with the behavior's name as the
                // message.
                default:
                    throw new NotImplementedException(masterTool.IssueBehavior.ToString());
            }
        }

        /// <summary>
        /// A set toolTypeOverride replaces the transfer object's SupportedStatusesType. A null
        /// Status or Maintenance collection stays null instead of becoming empty. Wrapped statuses
        /// get the flag false and the Generic log reason. Because Select is deferred, the wrappers
        /// are created each time the display enumerates these sequences.
        /// </summary>
        public static ToolDisplay CreateToolDisplay(WcfToolDisplay toolDisplay, ToolDisplayCache toolDisplayCache, StatusTypeSupportedDevices? toolTypeOverride = null)
        {
            return CreateToolDisplay(toolDisplay.Tool,
                                     toolDisplay.MasterTool,
                                     toolDisplay.HomeLocation,
                                     toolDisplay.HomeLocationPath,
                                     toolDisplay.Status?.Select(s => new ToolStatusDisplay(s, false, StatusLogReasons.Generic)),
                                     toolTypeOverride.HasValue ? toolTypeOverride.Value : toolDisplay.SupportedStatusesType,
                                     toolDisplayCache,
                                     toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                                     toolDisplay.IssueUnit,
                                     toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                                     toolDisplay.KitParentDescription,
                                     toolDisplay.Pocket, toolDisplay.Compartment,
                                     toolDisplay.AssignedEmployeeIds);
        }

        /// <summary>
        /// Always builds a DropOffToolDisplay, whatever the issue behavior, with the status type
        /// fixed to LockerHubToolDropOff. Unlike the general overload, it takes the compartment as
        /// a nullable number instead of the transfer object's compartment. It also passes no
        /// assigned employee ids.
        /// </summary>
        public static DropOffToolDisplay CreateDropOffToolDisplay(WcfToolDisplay toolDisplay, ToolDisplayCache toolDisplayCache, int? compartment = null)
        {
            return new DropOffToolDisplay(toolDisplay.Tool,
                                          toolDisplay.MasterTool,
                                          toolDisplay.HomeLocation,
                                          toolDisplay.HomeLocationPath,
                                          toolDisplay.Status?.Select(s => new ToolStatusDisplay(s, false, StatusLogReasons.Generic)),
                                          StatusTypeSupportedDevices.LockerHubToolDropOff,
                                          toolDisplayCache,
                                          toolDisplay.IssuedTool == null ? null : new IssuedToolDisplay(toolDisplay.IssuedTool),
                                          toolDisplay.IssueUnit,
                                          toolDisplay.Maintenance?.Select(m => new ToolMaintenanceDisplay(m, toolDisplay.MasterTool)),
                                          toolDisplay.KitParentDescription,
                                          toolDisplay.Pocket, compartment);
        }

        /// <summary>
        /// Factory Method for creation of a new tool display from master tool, default tool and home location information.
        /// Starts with an empty status collection; the supported status type comes from the home location's device.
        /// </summary>
        /// <param name="masterToolId"></param>
        /// <param name="homeLocationId"></param>
        /// <returns></returns>
        public static ToolDisplay CreateNewToolDisplay(DbConnectionStringBuilder dbConnectionString, int masterToolId, int homeLocationId, IUserDefinedFieldCacheProvider udfCache, out WcfDefaultTool defaultTool)
        {
            WcfMasterTool masterTool = null;
            WcfLocation homeLocation = null;
            WcfLocation locationDevice = null;
            // Set from the device ancestor lookup below before it is used.
            int locationDeviceId = -1;

            ToolDisplayCache toolDisplayCache = null; ;
            String locationPath;
            // The connection is disposed when this block ends, so every database read happens
            // inside it.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                toolDisplayCache = new ToolDisplayCache(dbConnection, udfCache);
                masterTool = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(masterToolId);
                // Matched on both part number and issue behavior; the result can be null, which is
                // handled below.
                defaultTool = new WcfDefaultToolGetter(dbConnection).GetByPartNumberAndIssueBehavior(masterTool.PartNumber, masterTool.IssueBehavior);
                homeLocation = new WcfLocationGetter(dbConnection).GetByPrimaryKey(homeLocationId);
                // Walks up from the home location to its device ancestor. That id becomes the
                // tool's device id and the root of the location path.
                locationDeviceId = new LocationTreeDb(dbConnection).GetDeviceAncestorId(homeLocationId);
                locationDevice = new WcfLocationGetter(dbConnection).GetByPrimaryKey(locationDeviceId);
                // The path runs from the home location up to the device found above, so both ids
                // must refer to the same tree.
                locationPath = new LocationTreeDb(dbConnection).GetLocationPath(homeLocationId, locationDeviceId);

                if (defaultTool == null)
                {
                    // When no default tool matches, one is built in memory from the master tool's
                    // part number, description, id and issue behavior, with id -1. It is returned
                    // through the out parameter, so the caller always gets a non-null default
                    // tool.
                    defaultTool = new WcfDefaultTool(-1, masterTool.PartNumber, masterTool.Description, masterTool.Id, masterTool.IssueBehavior);
                }
            }

            // Carries the master tool, default tool, device and home location ids gathered above.
            var tool = new WcfTool(masterToolId, defaultTool.Id, locationDeviceId, homeLocationId, null, -1);

            // Pocket, compartment and assigned employee ids keep their null defaults.
            return CreateToolDisplay(tool,
                                     masterTool,
                                     homeLocation,
                                     locationPath,
                                     new List<ToolStatusDisplay>(),
                                     locationDevice.LocationType.GetStatusTypeSupportedDevices(locationDevice.LocationType.IsDevice()),
                                     toolDisplayCache,
                                     null,   // issued tool display
                                     null,   // issue unit
                                     null,   // MaintenanceDisplay
                                     null);
        }
    }
}
