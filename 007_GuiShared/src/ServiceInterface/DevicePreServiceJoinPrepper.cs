/*
 * Prepares a device's local database to join a service by deleting, renumbering and rewriting rows
 * over one shared DbConnection. SyncPrep walks default tools, master tools, issued tools, pockets
 * and compartments. It moves IDs at or above 100000 to IDs from GetNextAvailableLocalId and passes
 * each record to DevicePartNumberSyncDb or DeviceToolSyncDb. ClearTablesBeforeSync empties shared
 * tables, then either trims the data to the joining employee, this device and its location subtree
 * (merge) or empties the device tables outright (restore). LocationRemap moves a location row and
 * its references to a new ID, and DeviceRemap builds on it to rename the device and move it with
 * its tool. No method here opens or closes the connection or begins a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Log = Common.Log;

namespace GuiShared.ServiceInterface
{
	/// <summary>
	/// Keeps no fields; each method builds its own getters and Db helpers from the connection it is
	/// given.
	/// </summary>
	public class DevicePreServiceJoinPrepper
	{
		/// <summary>
		/// Empties both tables with no WHERE clause; ClearTablesBeforeSync later repeats both
		/// deletes, and LocationRemap repeats the EventLog one.
		/// </summary>
		public void PreClearOldServiceEventsAndUpdates(DbConnection dbConnection)
		{
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM PendingUpdates", dbConnection))
			{
				command.ExecuteNonQuery();
			}
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM EventLog", dbConnection))
			{
				command.ExecuteNonQuery();
			}
		}

        /// <summary>
        /// Runs in a fixed order: default tools, master tools, issued tools (down-shift remaps,
        /// then a blanket reassignment to employeeId), pockets with their ROIs, and compartments
        /// last. deviceLocationId scopes the part-number sync helper and the pocket filter.
        /// employeeId goes both to DeviceToolSyncDb and into every IssuedTools row.
        /// </summary>
        public void SyncPrep(DbConnection dbConnection, int employeeId, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            // The two null arguments match every other getter built in this class; this one's
            // GetNextAvailableLocalId supplies the new DefaultTool IDs in step 1.
            var serviceDefaultToolGetter = new WcfDefaultToolGetter(dbConnection, null, null);

            //1) Prep DeviceDefaultTool Changed to ServiceDefaultTool
            var devicePartNumberSyncDb = new DevicePartNumberSyncDb(dbConnection, deviceLocationId, udfCache);

            // Computed once, then handed to every WcfMasterToolUpdate in steps 1 and 2, so both
            // steps send the same master-tool field IDs.
            var udfIds = udfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool).Select(u => u.ID).ToArray();

            // This one getter serves the key lookups in step 1 and hands out the new master IDs in
            // both steps 1 and 2.
            var serviceMasterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache, null, null);

            //Check MasterIdDefaults here to see if there's a MasterIdDefault in the service Master Tools that's already in use
            var defaultTools = serviceDefaultToolGetter.FilterByNonLocalIdsAssignedToTools();
            //This is really dumb but, ToDictionary cannot deal with duplicate keys......
            var defaultToolLookups = defaultTools.ToLookup(pr => pr.MasterIdDefault);

            // The lookup groups default tools by MasterIdDefault. For example, if tools A and B
            // both point at master 100020, they fall in one group, and renumbering A's master lets
            // B be pointed at the same new ID.
            foreach (var defaultTool in defaultTools)
            {
                // The fetched master object is mutated in place, and its Id feeds both the new
                // DefaultTool and the master tool update below, so both carry the same ID.
                var serviceMasterTool = serviceMasterToolGetter.GetByPrimaryKey(defaultTool.MasterIdDefault);
                //The Master Tool from service already exists in the DeviceMasterTool table itself

                if (serviceMasterTool.Id >= 100000)
                {
                    //No updates here, the service has a master tool with this ID but it doesn't exist in this device's database
                    //We can use the same masterId for our new default tool, since this default tool will be the one mapped to this master tool on this device

                    //Update the Master Tool's ID to use a localId ... part of several re-mappings that need to be done
                    serviceMasterTool.Id = serviceMasterToolGetter.GetNextAvailableLocalId();

                    //If any other tools use the old master tool ID that this device master tool defines, fix that too
                    foreach (var matchingDvcDefaultTool in defaultToolLookups[defaultTool.MasterIdDefault])
                    {
                        // Skips the tool currently being processed; only its siblings in the group
                        // are rewritten here.
                        if (matchingDvcDefaultTool == defaultTool)
                        {
                            continue;
                        }

                        // Logs the sibling before its master ID changes, so the log shows the
                        // duplicate's old state next to the new master.
                        Log.Write("Duplicate MasterIdDefaults found ... updating: Duplicate=" + matchingDvcDefaultTool.LogInfo() + "; New Master=" + serviceMasterTool.LogInfo());
                        // Changes only the in-memory object; nothing is written to the database at
                        // this point. Once a lookup is built its keys stay fixed, and indexing it
                        // with a key it lacks yields an empty group.
                        matchingDvcDefaultTool.MasterIdDefault = serviceMasterTool.Id;
                    }
                }

                // The record pairs the device tool as read with a new DefaultTool that gets a
                // fresh local ID and the master's current Id. The master update carries empty
                // maintenance and certification arrays; KitTemplate is an empty array for Kit
                // issue behavior and null for any other.
                var syncInfo = new WcfDevicePartNumberSyncInfo
                {
                    DeviceDefaultTool = defaultTool,
                    ServiceDefaultTool = new WcfDefaultTool(serviceDefaultToolGetter.GetNextAvailableLocalId(), defaultTool.PartNumber, defaultTool.Description, serviceMasterTool.Id, defaultTool.IssueBehavior),
                    MasterToolUpdate = new WcfMasterToolUpdate(serviceMasterTool, udfIds)
                    {
                        MasterMaintenances = new WcfMasterMaintenance[0],
                        Certifications = new int[0],
                        KitTemplate = serviceMasterTool.IssueBehavior == IssueBehavior.Kit ? new WcfMasterToolParentChild[0] : null,
                    }
                };

                // The sync helper was built with deviceLocationId and the UDF cache, so those
                // scope the remap along with the record.
                devicePartNumberSyncDb.RemapDevicePartNumber(syncInfo);
            }

            //2) Prep DeviceMasterTool remapping to serviceMasterTool
            var deviceMasterTools = serviceMasterToolGetter.FilterByNonLocalIdsAssignedToTools();

            // Each master tool returned here gets a fresh local ID; the update object then carries
            // the new ID while oldId keeps the previous one.
            foreach (var deviceMasterTool in deviceMasterTools)
            {
                // Must be captured before the next line overwrites Id, since RemapMasterTool needs
                // both values.
                var oldId = deviceMasterTool.Id;
                deviceMasterTool.Id = serviceMasterToolGetter.GetNextAvailableLocalId(); //Output'ed Tool will have this id

                // Shaped like the step 1 update: empty maintenances and certifications, and
                // KitTemplate empty only for Kit behavior.
                var masterToolUpdate = new WcfMasterToolUpdate(deviceMasterTool, udfIds)
                {
                    MasterMaintenances = new WcfMasterMaintenance[0],
                    Certifications = new int[0],
                    KitTemplate = deviceMasterTool.IssueBehavior == IssueBehavior.Kit ? new WcfMasterToolParentChild[0] : null
                };

                // Receives the pre-renumbering ID alongside the update that holds the new one.
                devicePartNumberSyncDb.RemapMasterTool(oldId, masterToolUpdate);
            }

            //3) Prep DeviceIssuedTool
            var deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
            //Device Down Shifts need to happen first
            var downShiftTools = deviceToolSyncDb.GetDownShiftSyncInfoForDevice();
            // Down-shift remaps run before the blanket IssuedTools UPDATE below; false is passed
            // here, whereas DeviceRemap passes true.
            foreach (var downShiftTool in downShiftTools)
            {
                deviceToolSyncDb.RemapTool(downShiftTool, false);
            }


            //Deploy the Update
            using (var command = DalFactory.GetDbCommand(@"Update IssuedTools SET
                EmployeeID = @newEmployeeId,
                LocationID = NULL,
                GenericID = NULL,
                WorkOrder = NULL", dbConnection))
            {
                // The statement has no WHERE clause: every IssuedTools row gets employeeId and
                // loses LocationID, GenericID and WorkOrder, whatever it held before.
                command.Parameters.Add(DalFactory.GetDbParameter("@newEmployeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }


            //4) Prep DevicePocket
            var pocketGetter = new WcfPocketGetter(dbConnection, null, null);
            // Supplies both the ROI for each pocket and fresh ROI IDs.
            var roiGetter = new WcfRoiGetter(dbConnection, null, null);
            // Only pockets filtered by deviceLocationId are remapped; pockets at other locations
            // keep their IDs.
            var devicePockets = new WcfPocketGetter(dbConnection, null, null).FilterByDeviceLocation(deviceLocationId);
            // LocalPocketID and LocalRoiID capture the IDs before any change, while the Pocket and
            // Roi objects may be renumbered below, so RemapPocket sees both old and new values.
            foreach (var devicePocket in devicePockets)
            {
                //Map Pocket & ROI's to the Service
                var syncInfo = new WcfPocketSyncData
                {
                    LocalPocketID = devicePocket.ID,
                    Pocket = devicePocket,
                    LocalRoiID = devicePocket.ROIID,
                    Roi = roiGetter.GetByPocketId(devicePocket.ID)
                };

                // For example, a pocket with ID 100005 takes the next local ID from pocketGetter,
                // while a pocket with ID 42 keeps it.
                if (syncInfo.Pocket.ID >= 100000)
                {
                    syncInfo.Pocket.ID = pocketGetter.GetNextAvailableLocalId();
                }
                if (syncInfo.Roi.ID >= 100000)
                {
                    // When the ROI is renumbered, the pocket's ROIID is updated as well so it
                    // points at the same ROI under its new ID; LocalRoiID still holds the old ID.
                    syncInfo.Roi.ID = roiGetter.GetNextAvailableLocalId();
                    syncInfo.Pocket.ROIID = syncInfo.Roi.ID;
                }

                // Uses the DeviceToolSyncDb created for step 3, so employeeId travels with the
                // pocket remap too.
                deviceToolSyncDb.RemapPocket(syncInfo);
            }

            // Runs after pockets; RemapAllToLocalIdRange takes no location argument, so
            // deviceLocationId does not narrow its scope here.
            var compRemapper = new CompartmentDeviceRemapper(dbConnection);
            compRemapper.RemapAllToLocalIdRange();
        }

        /// <summary>
        /// Acts as an upsert: it adds a placeholder employee if none has joiningEmployeeId, and
        /// otherwise updates the existing row. LastName and DisplayName become Temporary and the
        /// home location becomes deviceLocationId. ClearTablesRestore empties Employees entirely,
        /// and this method adds the row back when it is absent.
        /// </summary>
        public void JoiningEmployeeOverwrite(DbConnection dbConnection, int joiningEmployeeId, int deviceLocationId)
		{
			var joiningEmployee = new WcfEmployee
			{
				Id = joiningEmployeeId,
				LastName = "Temporary",
				HomeLocationId = deviceLocationId,
				DisplayName = "Temporary"
			};

			var employeeDb = new EmployeeDb(dbConnection, useIdentityPK: false);
			// A lookup that returns null picks Add; any other result picks Update with the same
			// placeholder object.
			if (employeeDb.GetById(joiningEmployeeId) == null)
			{
				employeeDb.Add(joiningEmployee);
			}
			else
			{
				employeeDb.Update(joiningEmployee);
			}
		}

		/// <summary>
		/// Order: reset a service parameter, delete the shared tables, run the merge or restore
		/// branch, drop user-defined fields and refresh the cache, then clear the standard tables.
		/// Link tables are deleted before the tables they name, such as AuditTypes_Locations before
		/// AuditTypes and ProfilesGranting before Profiles; keep that order when adding tables.
		/// </summary>
		public void ClearTablesBeforeSync(DbConnection dbConnection, int joiningEmployeeId, string deviceSerialNumber, int deviceLocationId, bool merging, IUserDefinedFieldCacheProvider udfCache)
		{
            //Handle case in which Service Needs to execute verification sync
		    var serviceParamsDb = new ServiceParametersDb(dbConnection);
            // Runs before any table is touched; the parameter is written with two null arguments
            // and a final 0.
            serviceParamsDb.UpdateSingleParameter(ParameterNamesService.ServiceVerificationSyncTransactionIdServiceLast, null, null, 0);

            //Assigned Tools
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Automations", dbConnection))
			{
				// Automations is emptied before AssignedTools under the same heading.
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AssignedTools", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			//Work Order White List
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM WorkOrderWhiteList", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			//Audit Types
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_Locations", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_MaintenanceTypes", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_StatusTypes", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			// Parent-child link tables are cleared ahead of the tool tables; restore deletes
			// ToolsParentChild again, by then already empty.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsParentChild", dbConnection))
			{
				command.ExecuteNonQuery();
			}
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM ToolsParentChild", dbConnection))
            {
                command.ExecuteNonQuery();
            }

            // Repeats PreClearOldServiceEventsAndUpdates, so this method does not depend on that
            // call having run first.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM PendingUpdates", dbConnection))
            {
                command.ExecuteNonQuery();
            }

            using (var command = DalFactory.GetDbCommand(@"DELETE FROM EventLog", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Employees_Locations_Profiles", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Groups_Locations_Profiles", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Employees_Groups", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM EmployeeCertifications", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsContacts", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsFavorites", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationTemplates_Generics", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterTools_Certifications", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ProfilesGranting", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Profiles", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM EmployeePins", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Badges", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			// Maintenance rows go in order: per-tool first, then per-master, then the types they
			// use.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ToolMaintenance", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterMaintenance", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MaintenanceTypes", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			// GenericId is nulled on every issued tool before LocationGenerics is emptied, so no
			// issued tool keeps a value for a deleted generic.
			using (var command = DalFactory.GetDbCommand(@"UPDATE IssuedTools Set GenericId = NULL", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationGenerics", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Notifications", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ScheduledReports", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Reports", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Groups", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			// ToolStatus is deleted before StatusTypes, the same dependent-first pattern used
			// throughout.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ToolStatus", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM StatusTypes", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Certifications", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Configs", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			// Employee and location customization links are removed before Customizations itself.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM EmployeeDefaultCustomizations", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationDefaultCustomizations", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Customizations", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsData", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ToolQuantityMonitors", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM IssueRules", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			// Categories_MasterTools is deleted before Categories.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Categories_MasterTools", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Categories", dbConnection))
			{
				command.ExecuteNonQuery();
			}
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM CompartmentEvents", dbConnection))
            {
                command.ExecuteNonQuery();
            }

            // Both branches run after the shared deletes and before the UDF drop. Merge keeps this
            // device's slice of the data, while restore empties the device, tool and location
            // tables outright.
            if (merging)
			{
				ClearTablesMerge(dbConnection, joiningEmployeeId, deviceSerialNumber, deviceLocationId);
			}
			else
			{
				ClearTablesRestore(dbConnection);
			}


			// Field definitions are deleted, then DropAllUserDefinedFields removes the fields on
			// the connection, and only then is the cache refreshed so it reflects the empty state.
			// A null udfCache skips the refresh.
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM UserDefinedFields", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			dbConnection.DropAllUserDefinedFields();
			udfCache?.RefreshCache(dbConnection);


			//Standard Tables
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Verifications", dbConnection))
			{
				// Units and Verifications are emptied here, after ClearTablesMerge has nulled the
				// MasterTools columns named after them.
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Units", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationTemplates", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocalFileServers", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM CustomText", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM FileTransferRequests", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Shifts", dbConnection))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Keeps only the joining employee, this device, the closure rows inside the device's
		/// location subtree, tagged tags, and tools at this device location. DefaultTools and
		/// MasterTools rows at or above 100000 are deleted, and locations are then pruned using the
		/// trimmed closure.
		/// </summary>
		private void ClearTablesMerge(DbConnection dbConnection, int joiningEmployeeId, string deviceSerialNumber, int deviceLocationId)
		{
			//Users are 1 to 1 with Employees. Employees delete cascades to users
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Employees WHERE ID <> @joiningEmployeeId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@joiningEmployeeId", SqlDbType.Int, joiningEmployeeId));
				// The joining employee survives this delete; JoiningEmployeeOverwrite can then
				// update that row in place.
				command.ExecuteNonQuery();
			}


	        //This leaves a bit of extra data behind, due to the fact that the closure table is cumulative
	        //In theory this should still work but we should keep an eye on it during testing
	        //Prevents new entries in the heirarchy from being placed on lookup tables already containing them
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsClosure
                WHERE Descendant NOT IN(SELECT Descendant FROM LocationsClosure WHERE Ancestor = @deviceLocationId)
                OR Ancestor NOT IN(SELECT Descendant FROM LocationsCLosure WHERE Ancestor = @deviceLocationId)", dbConnection))
	        {
		        // A closure row is kept only when both its Descendant and its Ancestor are in the
		        // descendant set of deviceLocationId. For example, with tree 1 -> 5 -> 9, the
		        // device at 5, and self rows at depth 0, the set is {5, 9}: row (5,9) stays and
		        // row (1,9) is deleted.
		        command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
		        command.ExecuteNonQuery();
	        }

	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Devices WHERE SerialNumber <> @deviceSerialNumber", dbConnection))
	        {
		        // The serial number is bound as NChar; every device with any other serial is
		        // deleted.
		        command.Parameters.Add(DalFactory.GetDbParameter("@deviceSerialNumber", SqlDbType.NChar, deviceSerialNumber));
		        command.ExecuteNonQuery();
	        }

	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tags WHERE ToolID IS NULL", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }

	        // These three columns are cleared on every master tool before Units and Verifications
	        // are emptied at the end of ClearTablesBeforeSync.
	        using (var command = DalFactory.GetDbCommand(@"UPDATE MasterTools SET IssueUnit = NULL, ReturnVerify = NULL, IssueVerify = NULL", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }

	        // The threshold is formatted into the SQL text rather than bound; DefaultTools is
	        // deleted before MasterTools.
	        using (var command = DalFactory.GetDbCommand(string.Format(@"DELETE FROM DefaultTools WHERE ID >= {0}", 100000), dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
	        using (var command = DalFactory.GetDbCommand(string.Format(@"DELETE FROM MasterTools  WHERE ID >= {0}", 100000), dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tools WHERE Deactivated = 1", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
	        // In SQL, NULL <> value is not true, so tools whose DeviceLocationID is NULL are not
	        // matched and survive this delete.
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tools WHERE DeviceLocationID <> @deviceLocationId", dbConnection))
	        {
		        command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
		        command.ExecuteNonQuery();
	        }
	        // Reads the trimmed closure, so it must run after the trim and before the closure is
	        // emptied. In the example above, location 1 has no depth-0 row left and is deleted.
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Locations WHERE ID NOT IN (SELECT Ancestor FROM LocationsClosure WHERE Depth = 0)", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
	        // Emptied in full after pruning; the closure is rebuilt later from other data.
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsClosure", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
	        // Deactivated locations are removed even when they sit inside the device's subtree.
	        using (var command = DalFactory.GetDbCommand(@"DELETE FROM Locations Where Deactivated = 1", dbConnection))
	        {
		        command.ExecuteNonQuery();
	        }
        }

        /// <summary>
        /// Empties device, tool, pocket and location tables with no filter, including every
        /// employee. Tags and IssuedTools go before Tools, PocketSignatures before Pockets,
        /// DefaultTools before MasterTools, and LocationsClosure before Locations.
        /// </summary>
        private void ClearTablesRestore(DbConnection dbConnection)
		{
			//Removed FK's need to first
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Compartments", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM IssuedTools", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tags", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Devices", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ToolsParentChild", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tools", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Pallets", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM PocketSignatures", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Pockets", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM ROIs", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM DefaultTools", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterTools", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Employees", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsClosure", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Batteries", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Locations", dbConnection))
			{
				command.ExecuteNonQuery();
			}
			using (var command = DalFactory.GetDbCommand(@"DELETE FROM DrawerData", dbConnection))
			{
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Preconditions: oldLocationId must exist and newLocationId must not. When either check
		/// fails, it logs and throws a bare Exception, and equal IDs return without changes. The
		/// old row is copied under the new ID, references are moved, several link tables are
		/// emptied, children are moved with RemapSubTree, and the old row is deleted last.
		/// </summary>
		public void LocationRemap(DbConnection dbConnection, int oldLocationId, int newLocationId)
		{
			// Logged before the equality check, so even a no-op request leaves a log line.
			Log.Write($"Remapping location from {oldLocationId} to {newLocationId}");

			//First Grab the Location from the old Id
			var locationDb = new LocationDb(dbConnection, false);
			var locationGetter = new WcfLocationGetter(dbConnection, null, null);

			if (oldLocationId == newLocationId)
			{
				Log.Write($"Ignoring remap request with identical old and new location ids of {oldLocationId}");
				return;
			}

			// A lookup that returns null triggers the warning and throw below, before anything is
			// written.
			var oldLocation = locationGetter.GetByPrimaryKey(oldLocationId);

			if (oldLocation == null)
			{
				Log.Write(Log.Type.Warning, $"Requested remap oldLocationId {oldLocationId} did not exist");
				throw new Exception();
			}

			var newLocation = locationGetter.GetByPrimaryKey(newLocationId);

			// An existing target row stops the remap; DeviceRemap avoids this by moving the
			// occupant aside first.
			if (newLocation != null)
			{
				Log.Write("Requested new location id already exists, must remap it prior to completing remap");
				throw new Exception();
			}

			//Setting CustomerId back to null, since we CAN have non-unique customer ids
			using (var command = DalFactory.GetDbCommand(@"Update Locations SET CustomerID = NULL WHERE ID = @oldLocationId", dbConnection))
			{
				// oldLocation was read before this UPDATE, so the copy added below still carries
				// the original CustomerId; only the old row loses it.
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			// The object read under the old key is reused, with only its Id changed, as the new
			// row.
			oldLocation.Id = newLocationId;
			locationDb.Add(oldLocation);

			//Remap Devices
			var deviceDb = new DeviceDb(dbConnection);

			var deviceGetter = new WcfDeviceGetter(dbConnection, null, null);
			// The device row and the Tools.DeviceLocationID, Pockets, Compartments and Pallets
			// updates apply only when a device sits at the old location; the later updates run
			// either way.
			var wcfExistingDevice = deviceGetter.GetByInventoryLocationId(oldLocationId);
			if (wcfExistingDevice != null)
			{
				wcfExistingDevice.InventoryLocationId = newLocationId;
				deviceDb.Update(wcfExistingDevice);

				// Get any tools without home locations
				// Map them to the device's location 
				using (var command = DalFactory.GetDbCommand(@"Update Tools SET DeviceLocationID = @newLocationId WHERE DeviceLocationID = @oldLocationId", dbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
					command.ExecuteNonQuery();
				}

				using (var command = DalFactory.GetDbCommand(@"Update Pockets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
					command.ExecuteNonQuery();
				}

				using (var command = DalFactory.GetDbCommand(@"Update Compartments SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
					command.ExecuteNonQuery();
				}


				using (var command = DalFactory.GetDbCommand(@"Update Pallets SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
				{
					command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
					command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
					command.ExecuteNonQuery();
				}
			}

			//Remap Device Config
			var configDb = new ConfigDb(dbConnection);
			var configGetter = new WcfConfigGetter(dbConnection, null, null);

			// The config is deleted and re-added rather than updated, because the location ID is
			// its key.
			var wcfExistingConfig = configGetter.GetByPrimaryKey(oldLocationId);

			//The config for the device is keyed off location id
			if (wcfExistingConfig != null)
			{
				configDb.Delete(oldLocationId);

				wcfExistingConfig.LocationId = newLocationId;
				configDb.Add(wcfExistingConfig);
			}

			//Remap Issued Tools
			using (var command = DalFactory.GetDbCommand(@"Update IssuedTools SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
			{
				// Each UPDATE touches only rows holding oldLocationId; matching zero rows is fine.
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//Remap Tools
			using (var command = DalFactory.GetDbCommand(@"Update Tools SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//Remap Employees
			using (var command = DalFactory.GetDbCommand(@"Update Employees SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//Remap Groups
			using (var command = DalFactory.GetDbCommand(@"Update Groups SET HomeLocationID = @newLocationId WHERE HomeLocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//Remap Location Contacts
			using (var command = DalFactory.GetDbCommand(@"Update LocationsContacts SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//Remap batteries
			using (var command = DalFactory.GetDbCommand(@"Update Batteries SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

			//pending updates should not be an issue, but just in case
			using (var command = DalFactory.GetDbCommand(@"Update PendingUpdates SET LocationID = @newLocationId WHERE LocationID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@newLocationId", SqlDbType.Int, newLocationId));
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}

            // Item must be placed in the ToolQuantityMonitors table on the Service DB
            // in an empty state before any device locations can assign monitors.
		    using (var command = DalFactory.GetDbCommand(
		        "UPDATE ToolQuantityMonitors SET LocationID = @newLocationID WHERE LocationID = @oldLocationID", dbConnection))
		    {
		        command.Parameters.Add(DalFactory.GetDbParameter("@newLocationID", SqlDbType.Int, newLocationId));
		        command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationID", SqlDbType.Int, oldLocationId));
		        command.ExecuteNonQuery();
		    }

            //Note: Can't do these in a multiple sense.
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Employees_Locations_Profiles", dbConnection))
			{
				// These deletes have no WHERE clause, so rows for every location go, not only
				// those for oldLocationId.
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Groups_Locations_Profiles", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM AuditTypes_Locations", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationDefaultCustomizations", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM LocationsFavorites", dbConnection))
			{
				command.ExecuteNonQuery();
			}

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM EventLog", dbConnection))
			{
				command.ExecuteNonQuery();
			}


			//Remap children
			var locationTreeDb = new LocationTreeDb(dbConnection);
			// Must run before the DELETE below, so that the old location has no children left when
			// its row is removed.
			locationTreeDb.RemapSubTree(oldLocationId, newLocationId);

			//Delete old location which should now be childless

			using (var command = DalFactory.GetDbCommand(@"DELETE FROM Locations WHERE ID = @oldLocationId", dbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@oldLocationId", SqlDbType.Int, oldLocationId));
				command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// A device missing from the table is only logged and the method returns. Otherwise it may
		/// rename the device, then moves its inventory location to newLocationId and moves its tool
		/// to newToolId through RemapTool.
		/// </summary>
		public void DeviceRemap(DbConnection dbConnection, string deviceSerialNumber, int newLocationId, int newToolId, string newDeviceSerialNumber, int employeeId, IUserDefinedFieldCacheProvider udfCache)
		{
			var deviceDb = new DeviceDb(dbConnection);
			var locationDb = new LocationDb(dbConnection, false);
			var locationGetter = new WcfLocationGetter(dbConnection, null, null);

			var deviceGetter = new WcfDeviceGetter(dbConnection, null, null);
			var oldDevice = deviceGetter.GetByPrimaryKey(deviceSerialNumber);

			if (oldDevice == null)
			{
				Log.Write(Log.Type.Warning, "No device entry found for provided serial number " + deviceSerialNumber + ".");
				return;
			}

			//Do the rename
			if (newDeviceSerialNumber != null && !string.Equals(newDeviceSerialNumber, oldDevice.SerialNumber))
			{
				//Remove old device entry (collisions here cause column violation in inventory location id since the FK references the devices key)
				using (var command = DalFactory.GetDbCommand(@"DELETE FROM Devices", dbConnection))
				{
					// Deletes every device row, not only the one being renamed; the same object is
					// then re-added under the new serial.
					command.ExecuteNonQuery();
				}

				//We've deleted our only device .... build a new one
				oldDevice.SerialNumber = newDeviceSerialNumber;
				deviceDb.Add(oldDevice);

				//Update Serial Number Service Parameter
				var parametersDb = new DeviceParametersDb(dbConnection);
				// Keeps the stored device serial parameter equal to the new device key.
				parametersDb.UpdateSingleParameter(ParameterNamesDevice.SerialNumber, newDeviceSerialNumber, null, null, null);

				//Update location
				var deviceLocation = locationGetter.GetByPrimaryKey(oldDevice.InventoryLocationId);
				// The device's inventory location is renamed to the new serial, and its CustomerId
				// is cleared.
				deviceLocation.Name = newDeviceSerialNumber;
				deviceLocation.CustomerId = null; //Setting CustomerId back to null, since we CAN have non-unique customer ids
				locationDb.Update(deviceLocation);
			}

			//The devices location actually changed
			if (oldDevice.InventoryLocationId != newLocationId)
			{
				//Box our location in so nothing gets overwritten on the database

				//Create new location box if needed
				if (locationGetter.GetByPrimaryKey(newLocationId) != null)
				{
					// Clears the target ID first. For example, if the device sits at 40, the
					// target 12 exists and the next free ID is 57: location 12 moves to 57, then
					// 40 moves to 12.
					var availableLocationId = locationDb.GetNextAvailableId();
					LocationRemap(dbConnection, newLocationId, availableLocationId);
				}

				// LocationRemap also updates the device's InventoryLocationId, which is why the
				// device is re-read below.
				LocationRemap(dbConnection, oldDevice.InventoryLocationId, newLocationId);
			}
			else
			{
				Log.Write("Device location id already matches new location id, no remap required");
			}

			//Find device on new location
			//This should be the only device at this Location

			var device = deviceGetter.GetByPrimaryKey(oldDevice.SerialNumber);

			var wcfToolGetter = new WcfToolGetter(dbConnection, null, null);
			// A device without a ToolId falls back to looking up tool key 0.
			var toolId = device.ToolId ?? 0;
			var tool = wcfToolGetter.GetByPrimaryKey(toolId);

			// The tool's home is set and saved under its current ID before RemapTool moves it to
			// newToolId.
			tool.HomeLocationID = newLocationId;

			var toolsDb = new ToolsDb(dbConnection, false);
			toolsDb.Update(tool);

			//Update tool id from check

			var updatedTool = new WcfToolUpdate
			{
				ToolID = tool.ID,
                Tool = tool
			};
			// ToolID was captured in the initializer before this line, so ToolID holds the old ID
			// and Tool.ID the new one.
			updatedTool.Tool.ID = newToolId;

            var deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, employeeId, udfCache);
            // Passes true, unlike the down-shift remaps in SyncPrep, which pass false.
            deviceToolSyncDb.RemapTool(updatedTool, true);

            // Re-read after all remaps so the CustomerId clear applies to the row as it now
            // stands.
            var newLocation = locationGetter.GetByPrimaryKey(newLocationId);
            newLocation.CustomerId = null; //Setting CustomerId back to null, since we CAN have non-unique customer ids
            locationDb.Update(newLocation);

        }

        /// <summary>
        /// Finds the device by inventory location and its tool by ToolId, then sets the tool's home
        /// to the location returned by GetByChildLocationId for that inventory location.
        /// </summary>
        public void DeviceToolFixupPostJoin(DbConnection dbConnection, int deviceLocationId)
        {
            var deviceGetter = new WcfDeviceGetter(dbConnection, null, null);
            var toolGetter = new WcfToolGetter(dbConnection, null, null);
            var locationGetter = new WcfLocationGetter(dbConnection, null, null);

            var device = deviceGetter.GetByInventoryLocationId(deviceLocationId);

            // ToolId.Value throws InvalidOperationException when the device has no ToolId.
            var tool = toolGetter.GetByPrimaryKey(device.ToolId.Value);
            var location = locationGetter.GetByChildLocationId(device.InventoryLocationId);

            // Only HomeLocationID changes; the tool is saved through ToolsDb created with false,
            // as in DeviceRemap.
            tool.HomeLocationID = location.Id;
            var toolsDb = new ToolsDb(dbConnection, false);
            toolsDb.Update(tool);
        }
	}
}
