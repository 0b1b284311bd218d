/*
 * Applies a batch of tool updates to the database. ManageUpdate pairs each update with the tool's
 * stored state, which comes either from the constructor or from a lookup by primary key. It then
 * runs four passes in a fixed order: clear unique values held by other tools, add, deactivate or
 * update each tool, rebuild maintenances from master maintenances, and finally write statuses,
 * maintenances, issued tool, quantity, kit items, pocket and assigned employees. The
 * mUseDbIdentity flag decides whether new tools are inserted one at a time or in a single batch.
 * It also decides whether deactivation clears pending updates and process records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database.ChangeLogging;
using Database.Getters;
using Database.UpdateManagers;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	/// <summary>
	/// Used as an IDbUpdateManager: Validate checks the batch, ManageUpdate writes it, and the info
	/// methods describe it.
	/// </summary>
	public class ToolUpdater : IDbUpdateManager
	{
		private readonly List<WcfToolUpdate> mUpdates;
		/// <summary>
		/// Parallel to mUpdates, with a null entry for each tool that did not exist yet. It is set
		/// by the pairs constructor or by LoadPreviousItems, and only GetPreviousInfo reads it.
		/// </summary>
		private List<WcfTool> mPreviousItems;
		private readonly bool mUseDbIdentity;
		/// <summary>
		/// Only the single-update constructor sets this flag.
		/// </summary>
		private readonly bool mCreateNewToolDeactivated;
		/// <summary>
		/// This is null unless the pairs constructor was used. In that case ManageUpdate loads the
		/// previous states itself.
		/// </summary>
		private readonly List<UpdateAndPrevious> mUpdatesWithPrevious;
		private readonly IUserDefinedFieldCacheProvider mUdfCache;

		/// <summary>
		/// A Previous of null marks the update as a new tool, and HandleToolAddsAndUpdates then
		/// takes the add branch.
		/// </summary>
		public class UpdateAndPrevious
		{
			public UpdateAndPrevious(WcfToolUpdate update, WcfTool previous = null)
			{
				Update = update;
				Previous = previous;
            }

			public WcfToolUpdate Update { get; }
			public WcfTool Previous { get; }
        }

		//Newly added tool that would be immediately removed could be added as deactivated and not notify everyone of existence
		public ToolUpdater(WcfToolUpdate update, IUserDefinedFieldCacheProvider udfCache, bool useDbIdentity = false, bool createToolAsDeactivated = false) :
			this(new List<WcfToolUpdate> { update }, udfCache, useDbIdentity)
		{
			// Assigned after chaining, because the list constructor does not take this flag.
			mCreateNewToolDeactivated = createToolAsDeactivated;
		}
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.Tools;
		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ToolUpdater(List<WcfToolUpdate> updates, IUserDefinedFieldCacheProvider udfCache, bool useDbIndentity = false)
		{
			mUpdates = updates;
			mUseDbIdentity = useDbIndentity;
			mUdfCache = udfCache;
		}

        /// <summary>
        /// The caller supplies the previous states, so ManageUpdate does no lookup. Identity insert
        /// defaults to true here, unlike the other constructors.
        /// </summary>
        public ToolUpdater(List<UpdateAndPrevious> updatesWithPrevious, IUserDefinedFieldCacheProvider udfCache, bool useDbIndentity = true)
        {
			mUdfCache = udfCache;
			mUpdatesWithPrevious = updatesWithPrevious;
			mUpdates = updatesWithPrevious.Select(uwp => uwp.Update).ToList();
            mUseDbIdentity = useDbIndentity;
			mPreviousItems = updatesWithPrevious.Select(uwp => uwp.Previous).ToList();
		}

        public string GetUpdateType()
		{
			return "ToolUpdater";
		}

		public string GetUpdateInfo()
		{
			string updateInfo = null;
			// For example, three updates give "Number of Updates = 3". A null or empty list gives
			// "(Empty)".
			if (mUpdates?.Count > 1) {
				updateInfo = String.Format("Number of Updates = {0}", mUpdates.Count);
			} else if (mUpdates?.Count == 1) {
				updateInfo = mUpdates.First().LogInfo();
			}

			return updateInfo ?? "(Empty)";
		}

		public string GetPreviousInfo()
		{
			if (mUpdates.Count > 1) {
				// Before ManageUpdate loads them, mPreviousItems may be null and the count is 0.
				// With five updates of which two tools existed, the result is "2 / 5".
				int count = mPreviousItems?.Count(pt => pt != null) ?? 0;
                return string.Format("Number of previous tools / updates = {0} / {1}", count, mUpdates.Count);
			}
			if (mUpdates.Count == 1) {
				return mPreviousItems?.FirstOrDefault()?.LogInfo() ?? "(Empty)";
			}
			return "(Empty)";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			if (mUseDbIdentity) {
				return new List<WcfEventLog>();
			}
			
			throw new NotImplementedException("to do");
		}


		/// <summary>
		/// Delegates the whole batch to the validator along with the identity flag and the
		/// user-defined field cache.
		/// </summary>
		public List<ValidationError> Validate(LogInfo logInfo)
		{
			var validationFailures = WcfToolUpdateValidator.Validate(mUpdates, logInfo.DbConnection, mUseDbIdentity, mUdfCache);
			return validationFailures;
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			// Each later pass reads Previous from these pairs to choose between add, deactivate
			// and update.
			var updatesWithPrevious = mUpdatesWithPrevious ?? LoadPreviousItems(logInfo.DbConnection);

            // Runs before any tool is written, so that a Tag, CustomerID or ColorTag taken from
            // another tool is released first.
            PreClearUniqueFields(logInfo.DbConnection);
			HandleToolAddsAndUpdates(logInfo, updatesWithPrevious);
			// Runs after the adds, including the batch add at the end of the previous pass, so
			// that maintenance rows are only added for tools that are already stored.
			CreateToolMaintenancesForToolSpecialCases(logInfo.DbConnection, updatesWithPrevious);
			HandleAssociatedToolUpdates(logInfo.DbConnection, updatesWithPrevious);
		}

        private List<UpdateAndPrevious> LoadPreviousItems(DbConnection dbConnection)
        {
	        var toolGetter = new WcfToolGetter(dbConnection);
            // Lightweight updates carry no Tool, so the lookup falls back to ToolID.
            var itemsWithPrevious = mUpdates.Select(u => new UpdateAndPrevious(u, toolGetter.GetByPrimaryKey(u.Tool?.ID ?? u.ToolID))).ToList();
            mPreviousItems = itemsWithPrevious.Select(uwp => uwp.Previous).ToList();

            return itemsWithPrevious;
        }

        private void PreClearUniqueFields(DbConnection dbConnection)
        {
	        var toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
	        foreach (var wcfToolUpdate in mUpdates)
	        {
		        // Updates without a Tool have no unique values to claim.
		        if (wcfToolUpdate.Tool != null)
		        {
			        if (wcfToolUpdate.Tool.Tag != null) {
				        toolsDb.ClearTagNotAssignedToTool(wcfToolUpdate.Tool.ID, wcfToolUpdate.Tool.Tag);
			        }
			        if (wcfToolUpdate.Tool.CustomerID != null || wcfToolUpdate.Tool.ColorTag != null) {
				        toolsDb.ClearUniqueFieldsNotAssignedToId(wcfToolUpdate.Tool.ID, wcfToolUpdate.Tool.CustomerID, wcfToolUpdate.Tool.ColorTag);
			        }
		        }
	        }
        }

		private void HandleToolAddsAndUpdates(LogInfo logInfo, List<UpdateAndPrevious> updatesWithPrevious)
		{
			var dbConnection = logInfo.DbConnection;
			var toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);
			var toolToolAddList = new List<WcfTool>();

            foreach (var uWithP in updatesWithPrevious)
			{
				var update = uWithP.Update;
				var previous = uWithP.Previous;

				if (update.Tool == null) continue; //"Lightweight" update with only consumables

				if (previous == null)
				{
					// A new tool that is deactivated and has MasterToolID 0 is not stored. Its
					// statuses and maintenances below still get the tool ID.
					if (!update.Tool.Deactivated || update.Tool.MasterToolID != 0) //Don't bother storing tools which will never be used
					{
						if (mCreateNewToolDeactivated) {
							update.Tool.Deactivated = true;

							// The unique values are blanked for the insert and then restored, so
							// the deactivated row holds none of them while the in-memory update
							// keeps them.
							var existingTag = update.Tool.Tag;
							var existingCustomerID = update.Tool.CustomerID;
							var existingColorTag = update.Tool.ColorTag;
							update.Tool.Tag = null;
							update.Tool.CustomerID = null;
							update.Tool.ColorTag = null;
							toolsDb.Add(update.Tool);
							update.Tool.Tag = existingTag;
							update.Tool.CustomerID = existingCustomerID;
							update.Tool.ColorTag = existingColorTag;
						}
						else if (mUseDbIdentity) {
							toolsDb.Add(update.Tool);
						}
						else {
							// Collected here and inserted in one call after the loop.
							toolToolAddList.Add(update.Tool);
						}
					}
					//ID fields must be set when adding new objects.
					if (update.ToolStatuses != null)
						foreach (var ts in update.ToolStatuses) {
							ts.ToolID = update.Tool.ID;
						}
					if (update.ToolMaintenances != null)
						foreach (var tm in update.ToolMaintenances) {
							tm.ToolId = update.Tool.ID;
						}
                    //Handle phantom tools
                    if (update.IssuedTool != null)
                    {
	                    // An issued tool that logged to itself is repointed along with it;
	                    // otherwise its LoggingToolId keeps pointing at the other tool.
	                    if (update.IssuedTool.ToolId == update.IssuedTool.LoggingToolId) {
		                    update.IssuedTool.LoggingToolId = update.ToolID;
	                    }
						update.IssuedTool.ToolId = update.ToolID;
                    }
                }
				else if (!previous.Deactivated && update.Tool.Deactivated) //go from active to inactive state
				{
					// Nulling these lists keeps HandleAssociatedToolUpdates from writing statuses
					// or maintenances back for the deactivated tool.
					update.ToolMaintenances = null;
					new ToolMaintenanceDb(dbConnection, false).DeleteAllForToolId(update.Tool.ID); //UseIdentityInsert is false; IDs are assigned normally
					update.ToolStatuses = null;
					new ToolStatusDb(dbConnection).DeleteAllForToolId(update.Tool.ID);
					
					//Special handling of phantom tools
					var issuedTool = new IssuedToolDb(dbConnection).GetById(update.Tool.ID);
					bool isPhantom = false;
					if (issuedTool != null && issuedTool.LoggingToolId != issuedTool.ToolId) {
						isPhantom = true;
					}
					update.IssuedTool = null; //The recorded issued tool will be changed to point to a physical tool (instead of this)
					new IssuedToolDb(dbConnection).Delete(update.Tool.ID);

					new CompartmentDb(dbConnection, mUseDbIdentity, !mUseDbIdentity).RemoveToolFromCompartment(update.Tool.ID);
					update.KitTools = null;
					AddToToolsParentChild(new ToolsParentChildDb(dbConnection), new WcfToolsParentChild(update.Tool.ID, -1, null)); //Kit items are orphaned when kit is removed

					// Pending updates and in-process records are only cleared when identity insert
					// is used.
					if (mUseDbIdentity) {
						new PendingUpdateDb(dbConnection).DeleteAllForToolId(update.Tool.ID);
						new ToolsInProcessDb(dbConnection).DeleteByToolId(update.Tool.ID);
						new ToolProcessHistoryDb(dbConnection).UpdateCompletionTimeByToolIdForActiveProcesses(update.Tool.ID, logInfo.LogTime);
					}
					// An empty list removes every employee assignment for the tool.
					new AssignedToolsDb(dbConnection).UpdateEmployeesAssignedToTool(update.Tool.ID, new List<int>());

					if (isPhantom) {
						// The phantom's event history is moved to its logging tool before the
						// phantom row is deleted.
						using (var dbCommand = DalFactory.GetDbCommand("UPDATE EventLog SET ToolID = @parentToolID WHERE ToolID = @phantomToolID", dbConnection)) { //Don't bother with identity insert...we won't ever use the history of the phantom tool
							dbCommand.Parameters.Add(DalFactory.GetDbParameter("@parentToolID", SqlDbType.Int, issuedTool.LoggingToolId));
							dbCommand.Parameters.Add(DalFactory.GetDbParameter("@phantomToolID", SqlDbType.Int, issuedTool.ToolId));
							dbCommand.ExecuteNonQuery();
						}
						toolsDb.Delete(update.Tool.ID); //Remove the phantom tool
					} else {
						toolsDb.Deactivate(update.Tool); //Wait until after update of the tool maintenances just in case all the tools were simultaneously deactivated.
					}
				}

				else //ID already exists, update
				{
					toolsDb.Update(update.Tool);
					// The maintenances deleted here are recreated from the new master tool in
					// CreateToolMaintenancesForToolSpecialCases.
					if (previous.MasterToolID != update.Tool.MasterToolID) { //Refresh maintenance whenever the master tool id changes
                        new ToolMaintenanceDb(dbConnection, false).DeleteAllForToolId(update.Tool.ID); //UseIdentityInsert is false; IDs are assigned normally
					}
				}
			}

			// New tools without identity insert are inserted together, after every other tool in
			// the batch has been handled.
			if (toolToolAddList.Count > 0) {
				toolsDb.Add(toolToolAddList);
			}
		}

		private void CreateToolMaintenancesForToolSpecialCases(DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
		{
			foreach (var uWithP in updatesWithPrevious)
			{
				var update = uWithP.Update;
				var previous = uWithP.Previous;

				// This triggers for a new active tool, for a tool going from deactivated to
				// active, or for a changed MasterToolID. Lightweight updates and deactivations
				// never match. For example, Previous null with Deactivated false matches the first
				// clause.
				if ((update.Tool?.Deactivated == false && (previous?.Deactivated == true || previous == null)) ||
				    (update.Tool != null && previous != null && update.Tool.MasterToolID != previous.MasterToolID)) {
					var masterMaintenances = new MasterMaintenanceDb(dbConnection, mUseDbIdentity).GetListForMasterToolId(update.Tool.MasterToolID);
					foreach (var masterMaintenance in masterMaintenances) {
						// Each master maintenance is copied as a new maintenance bound to this
						// tool's ID.
						var tm = masterMaintenance.ConvertToNewToolMaintenance(update.Tool.ID);
						new ToolMaintenanceDb(dbConnection, false).Add(tm); //UseIdentityInsert flag is false; IDs are assigned normally
					}
				}
			}
		}

		private void HandleAssociatedToolUpdates(DbConnection dbConnection, List<UpdateAndPrevious> updatesWithPrevious)
		{
			var toolsDb = new ToolsDb(dbConnection, mUseDbIdentity);

			foreach (var uWithP in updatesWithPrevious)
			{
				var update = uWithP.Update;
				var previous = uWithP.Previous;
				var toolId = update.Tool?.ID ?? update.ToolID;

				//Lightweight updates could have empty Tool (with ToolId filled) to avoid deserialization overhead

				if (!(update.Tool?.Deactivated ?? previous?.Deactivated ?? true) || mUseDbIdentity) //Don't bother storing tools which will never be used, unless acording to identity insert
				{
					if (update.ToolStatuses != null) {
						var toolStatusesDb = new ToolStatusDb(dbConnection);
						// The tool's statuses are replaced as a whole rather than merged.
						toolStatusesDb.DeleteAllForToolId(toolId);
						foreach (var ts in update.ToolStatuses) {
							toolStatusesDb.Add(ts);
						}
					}

					if (update.ToolMaintenances != null) {
						var toolMaintenancesDb = new ToolMaintenanceDb(dbConnection, true);
						foreach (var tm in update.ToolMaintenances) {
							toolMaintenancesDb.Update(tm);
						}
					}

					// A null IssuedTool deletes the record. Otherwise the record is added or
					// updated depending on whether it already exists.
					if (update.UpdateIssuedTool) {
						var issuedToolDb = new IssuedToolDb(dbConnection);
						if (update.IssuedTool == null) {
							issuedToolDb.Delete(update.ToolID);
						} else if (issuedToolDb.GetById(update.ToolID) == null) {
							issuedToolDb.Add(update.IssuedTool);
						} else {
							issuedToolDb.Update(update.IssuedTool);
						}
					}

					if (update.QuantityUpdate != null) {
						toolsDb.UpdateQuantity(toolId, (int) update.QuantityUpdate);
					}

					if (update.KitTools != null) {
						//Clear related kit items
						var toolsParentChildDb = new ToolsParentChildDb(dbConnection);
						// An entry with parent -1 clears the tool's existing kit items. The new
						// items then get this tool as their parent and are added.
						AddToToolsParentChild(toolsParentChildDb, new WcfToolsParentChild(toolId, -1, null, null));
						foreach (var kitItem in update.KitTools) {
							kitItem.ParentId = toolId;
						}

						AddToToolsParentChild(toolsParentChildDb, update.KitTools.ToList());
					}

					if (update.PocketIdUpdate != null) {
						// -1 clears the pocket, for example PocketIdUpdate -1 stores null, while 7
						// stores 7.
						toolsDb.UpdatePocket(toolId, update.PocketIdUpdate == -1 ? (int?) null : (int?) update.PocketIdUpdate);
					}

					//Assigned Technicians
					if (update.AssignedEmployeeIds != null) {
						new AssignedToolsDb(dbConnection).UpdateEmployeesAssignedToTool(toolId, update.AssignedEmployeeIds.ToList());
					}
				}
			}
		}

		/// <summary>
		/// Becomes true once either helper below writes a parent-child row. Only those helpers set
		/// it.
		/// </summary>
		public bool ToolsParentChildModified { get; private set; }

		private void AddToToolsParentChild(ToolsParentChildDb tpcDb, WcfToolsParentChild item)
		{
			tpcDb.Add(item);
			ToolsParentChildModified = true;
		}

		private void AddToToolsParentChild(ToolsParentChildDb tpcDb, List <WcfToolsParentChild> items)
		{
			tpcDb.Add(items);
			ToolsParentChildModified = true;	
		}
	}

}
