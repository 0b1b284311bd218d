/*
 * Applies a batch of master tool updates to either a service database or a device's own database,
 * and keeps the linked tables in step: maintenances, certifications, kit templates, quantity
 * monitors and extra data. The constructor stores the update list. Validate and ManageUpdate then
 * each work through the connection carried by the LogInfo. ManageUpdate takes the updates in list
 * order, writes the master tool record and then each attached collection; on a service database it
 * also writes event logs and queues pending updates for active devices. Events it writes, or
 * receives from nested updaters, collect in RecordedEvents, while LogChanges itself returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;

namespace Database.UpdateManagers
{
	public class MasterToolUpdater : IDbUpdateManager
	{
		public ConditionLocations ConditionLocation { get; } = ConditionLocations.MasterToolDb;
		/// <summary>
		/// Filled only when an existing master tool is updated without being newly deactivated on a
		/// non-service database; ids from several updates are appended without removing duplicates.
		/// </summary>
		public List<int> AffectedToolIds { get; } = new List<int>();
		
		private readonly List<WcfMasterToolUpdate> mUpdateList;
		/// <summary>
		/// Reassigned for each update in ManageUpdate to the stored record read before any write,
		/// or null when the id is new; after the loop it describes the last update.
		/// </summary>
		private WcfMasterTool mPreviousItem;
		private readonly bool mIsServiceDb;
		private readonly bool mIsDeviceWithDb;
		
		/// <summary>
		/// Stays -1 when no device location id is given; it is only read when mIsDeviceWithDb is
		/// true.
		/// </summary>
		private readonly int mDeviceLocationId = -1;
		private ToolQuantityMonitorUpdater mQtyMonitorUpdater;
		private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
		/// <summary>
		/// Filled lazily by GetUserDefinedFields and then reused for the life of this instance.
		/// </summary>
		private List<WcfUserDefinedField> mUserDefinedFields;
		
		private readonly IUserDefinedFieldCacheProvider mUdfCache;

		/// <summary>
		/// Prefers the injected cache provider and falls back to a query on the given connection;
		/// the result is kept, so later calls skip both lookups.
		/// </summary>
		private List<WcfUserDefinedField> GetUserDefinedFields(DbConnection dbConnection)
		{
			if (mUserDefinedFields == null)
			{
				if (mUdfCache != null)
				{
					mUserDefinedFields = mUdfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool);
				}
				else
				{
					var udfGetter = new WcfUserDefinedFieldGetter(dbConnection);
					mUserDefinedFields = udfGetter.FilterByTargetTable(UserDefinedFieldTargets.MasterTool);
				}
			}

			return mUserDefinedFields;
		}

		/// <summary>
		/// Builds an update carrying the full stored state of one master tool: the record, its
		/// maintenances, certification ids, its kit template when it is a kit, and optionally its
		/// data row. Logs an error and returns null when the id is not found.
		/// </summary>
		public static WcfMasterToolUpdate GetMasterToolUpdate(int id, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool includeData = false)
		{
			var masterToolGetter = new WcfMasterToolGetter(dbConnection, udfCache);
			var masterTool = masterToolGetter.GetByPrimaryKey(id);
			if (masterTool == null)
			{
				Log.Write(Log.Type.Error, "MasterTool id {0} does not exist for id = ", id);
				return null;
			}

			var update = new WcfMasterToolUpdate(masterTool, udfCache.GetUserDefinedFieldCache(UserDefinedFieldTargets.MasterTool).Select(u => u.ID).ToArray())
			{
				MasterMaintenances = new MasterMaintenanceDb(dbConnection, true).GetListForMasterToolId(id).ToArray(),
				Certifications = new MasterTools_CertificationsGetter(dbConnection).FilterByMasterToolId(id).Select(c => c.Id2).ToArray()
			};

			// KitTemplate is only loaded for kit tools; for other issue behaviors it keeps the
			// value set by the update's constructor.
			if (masterTool.IssueBehavior == IssueBehavior.Kit)
			{
				var partsGetter = new WcfMasterToolParentChildGetter(dbConnection);
				update.KitTemplate = partsGetter.FilterByParentId(masterTool.Id).ToArray();
			}

			if (includeData)
			{
				var dataGetter = new WcfMasterToolDataGetter(dbConnection);
				update.MasterToolData = dataGetter.GetByPrimaryKey(masterTool.Id);
			}

			return update;
		}

		/// <summary>
		/// A non-null location id marks the target as a device with its own database; for example 7
		/// gives mIsDeviceWithDb true and mDeviceLocationId 7, and null gives false and -1.
		/// </summary>
		public MasterToolUpdater(List<WcfMasterToolUpdate> updates, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
		{
			mUpdateList = updates;
			mIsServiceDb = isServiceDb;
			mIsDeviceWithDb = deviceDbLocationId != null;
			if (deviceDbLocationId != null)
			{
				mDeviceLocationId = (int)deviceDbLocationId;
			}
			mUdfCache = udfCache;
		}

		public string GetUpdateType()
		{
			return nameof(MasterToolUpdater);
		}

		public string GetUpdateInfo()
		{
			// Each update's log text goes on its own line; a null list reports "(Empty)".
			var updateInfo = mUpdateList == null ? "(Empty)" : string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
			return updateInfo;
		}

		public string GetPreviousInfo()
		{
			// Reports "(Empty)" before ManageUpdate has run or when the last update added a new
			// master tool.
			return mPreviousItem?.LogInfo() ?? "(Empty)";

		}

		/// <summary>
		/// Returns no events; the events from ManageUpdate are exposed through RecordedEvents
		/// instead.
		/// </summary>
		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			var retVal = new List<WcfEventLog>();
			
			return retVal;
		}
		
		public List<WcfEventLog> RecordedEvents => mRecordedEvents;
		
		public List<ValidationError> Validate(LogInfo logInfo)
		{
			var retVal = new List<ValidationError>();

			if (mUpdateList != null)
			{
				// Validator errors from all updates are concatenated; a null list yields no
				// errors.
				retVal.AddRange(mUpdateList.SelectMany(update => WcfMasterToolUpdateValidator.Validate(update, logInfo.DbConnection, mUdfCache, mIsServiceDb)));
			}

			return retVal;
		}

		public void ManageUpdate(LogInfo logInfo)
		{
			if (mUpdateList == null) return;

			var masterToolDb = new MasterToolDb(logInfo.DbConnection, mIsServiceDb, mUdfCache);
			var pendingUpdatesDb = new PendingUpdateDb(logInfo.DbConnection);
			var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
			// One timestamp shared by the pending updates for master tool data and master tools,
			// while event logs and kit pending updates use logInfo.LogTime.
			var now = DateTime.UtcNow;
			var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
			var masterToolDataDb = new MasterToolsDataDb(logInfo.DbConnection);
			var masterToolDataGetter = new WcfMasterToolDataGetter(logInfo.DbConnection);
			var toolDb = new ToolsDb(logInfo.DbConnection, mIsServiceDb);

			foreach (var update in mUpdateList)
			{
				//if update.MasterTool is null, then this report uses a device's master tool database to service a device's master tool database.
				//Because the IDs are the same, update.MasterTool.Tag has the tag number of the tool we are checking out
				//Therefore we should clear this tag regardless of whether we are keeping it
				if (!mIsServiceDb)
				{
					// Runs before the add or update below, so the tag is cleared ahead of writing
					// this master tool.
					if (update.MasterTool?.Tag != null)
					{
						masterToolDb.ClearTagNotAssignedToMasterTool(update.MasterTool.Id, update.MasterTool.Tag);
					}
				}

				// Read before any write so it holds the stored state used for the deactivation
				// check, the issue behavior fallback and change logging; null selects the add
				// path.
				mPreviousItem = masterToolGetter.GetByPrimaryKey(update.Id);
				if (mPreviousItem == null)
				{
					masterToolDb.Add(update.MasterTool);
				}
				else
				{
					// Only the change from active to deactivated takes this path; an already
					// deactivated tool that is updated again falls through to the plain update
					// below.
					if (!mPreviousItem.Deactivated && (update.MasterTool?.Deactivated ?? false))
					{
						update.MasterTool.IssueVerify = null;
						update.MasterTool.ReturnVerify = null;
						// Empty arrays rather than null, so the maintenance, certification and kit
						// blocks below still run and remove the existing rows.
						update.MasterMaintenances = new WcfMasterMaintenance[] { };
						update.Certifications = new int[] { };
						update.KitTemplate = new WcfMasterToolParentChild[] { };

						//If a master tool is deactivated, it is de-assigned from any kits that it was assigned to
						var partsGetter = new WcfMasterToolParentChildGetter(logInfo.DbConnection);
						foreach (var tParent in partsGetter.FilterByChildId(update.Id))
						{
							// One removal event per kit that listed this tool as a component,
							// added to RecordedEvents before the links are deleted.
							mRecordedEvents.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, tParent.ParentId, tParent.ChildId, tParent.LocationGenericsId));
						}
						var kitDb = new MasterToolsParentChildDb(logInfo.DbConnection);
						kitDb.DeleteByChildId(update.Id);

						//A deactivated MasterTool also destroys QuantityMonitors
						var qmDb = new ToolQuantityMonitorsDb(logInfo.DbConnection);
						// The monitors for this master tool at the root location are marked
						// deleted and stored on the update, where the quantity monitor step below
						// applies them on a service database.
						var qmToDelete = qmDb.GetListOfAllForLocation(EventLog.ROOT_LOCATION_ID, update.Id);
						qmToDelete.ForEach(qm => qm.Delete());
						update.ToolQuantityMonitors = qmToDelete.ToArray();
						masterToolDb.Update(update.MasterTool);
					}
					//the second check is for devices with a services db, to differentiate between
					//an update with missing master data (ok), and the device master tool db just making initial empty checkout table (not ok).
					else if (update.MasterTool != null)
					{
						masterToolDb.Update(update.MasterTool);
						if (!mIsServiceDb)
						{
							// Active tools of this master tool are reported so that callers can
							// refresh them.
							AffectedToolIds.AddRange(toolDb.GetActiveIdForMasterToolId(update.Id));
						}
					}
				}
				// Maintenances are reconciled by Id: for example, with existing ids {1,2} and
				// update ids {2,3}, id 1 is deleted, id 3 is added and id 2 is updated.
				if (update.MasterMaintenances != null)
				{
					var maintDb = new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb);
					var toolMaintDb = new ToolMaintenanceDb(logInfo.DbConnection, false);//maint events managed in logger
					List<WcfEventLog> events = new List<WcfEventLog>();

					var existingMaints = maintDb.GetListForMasterToolId(update.Id);
					var maintsToDelete = existingMaints.Where(em => !update.MasterMaintenances.Any(m => m.Id == em.Id));
					foreach (var maint in maintsToDelete)
					{
						// Instance maintenances on the tools are removed before the master
						// maintenance they come from.
						toolMaintDb.DeleteForToolInstances(maint.Id);

						if (mIsServiceDb)
						{
							events.Add(MasterMaintenanceLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, update.Id, $"{maint.CustomText}"));
						}
						maintDb.Delete(maint);
					}

					var maintsToAdd = update.MasterMaintenances.Where(um => !existingMaints.Any(m => m.Id == um.Id));
					foreach (var maint in maintsToAdd)
					{
						// A new maintenance is tied to this master tool before it is saved and
						// copied to every tool instance.
						maint.MasterToolId = update.Id;

						if (mIsServiceDb)
						{
							events.AddRange(MasterMaintenanceChangeLogger.LogChanges(maint, null, logInfo, mIsServiceDb));
						}
						maintDb.Add(maint);
						toolMaintDb.AddForAllMasterToolInstances(maint.ConvertToNewToolMaintenance(-1), maint.MasterToolId);
					}

					var maintsToUpdate = update.MasterMaintenances.Where(m => existingMaints.Any(em => m.Id == em.Id));
					foreach (var maintUpdate in maintsToUpdate)
					{
						if (mIsServiceDb)
						{
							events.AddRange(MasterMaintenanceChangeLogger.LogChanges(maintUpdate, existingMaints.First(em => em.Id == maintUpdate.Id), logInfo, mIsServiceDb));
						}
						maintDb.Update(maintUpdate);
						// Pushes the new WarningDays onto every tool instance of this maintenance.
						toolMaintDb.UpdateWarningDateForAllMasterMaintInstances(maintUpdate.WarningDays, maintUpdate.Id);
					}

					// Events are only built on a service database, so only there are they written
					// and recorded.
					if (events.Any())
					{
						var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
						foreach (var eventLog in events)
						{
							logDb.AddEventLog(eventLog);
						}

						mRecordedEvents.AddRange(events);
					}
				}
				if (update.Certifications != null)
				{
					if (mIsServiceDb && update.Certifications != null)
					{
						// Certification ids are compared as sets: with current {1,2} and update
						// {2,5}, 5 is logged as added and 1 as removed; a certification that is
						// not found logs a null display name.
						var currentMasterToolsCertifications = new MasterTools_CertificationsGetter(logInfo.DbConnection).FilterByMasterToolId(update.Id).Select(c => c.Id2).ToList();
						var addedMasterToolCertifications = update.Certifications.Except(currentMasterToolsCertifications).ToList();
						var removedMasterToolCertifications = currentMasterToolsCertifications.Except(update.Certifications).ToList();
						
						var certGetter = new WcfCertificationGetter(logInfo.DbConnection);
						var events = addedMasterToolCertifications.Select(c => MasterTools_CertificationsLogBuilder.Added(logInfo.LogTime, logInfo.EmployeeId, update.Id, certGetter.GetByPrimaryKey(c)?.DisplayName))
							.Concat(removedMasterToolCertifications.Select(c => MasterTools_CertificationsLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, update.Id, certGetter.GetByPrimaryKey(c)?.DisplayName))).ToList();
						
						var logDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
						foreach (var eventLog in events)
						{
							logDb.AddEventLog(eventLog);
						}

						mRecordedEvents.AddRange(events);
					}
					
					var certUpdater = new MasterTools_CertificationsDb(logInfo.DbConnection);
					// The stored set is replaced with the update's list on every database type;
					// only the logging above is limited to the service database.
					certUpdater.UpdateCertificationsForMasterTool(update.Id, update.Certifications.ToList());
				}
				if (update.KitTemplate != null)
				{
					// Falls back to the stored record's issue behavior when the update has no
					// master tool; a template for a non-kit tool is ignored.
					var toolType = update.MasterTool?.IssueBehavior ?? mPreviousItem?.IssueBehavior;
					if (toolType == IssueBehavior.Kit)
					{
						var events = new List<WcfEventLog>();
						
						var masterKitDb = new MasterToolsParentChildDb(logInfo.DbConnection);
						foreach (var kitTool in update.KitTemplate)
						{
							kitTool.ParentId = update.Id;
						}

						if (mIsServiceDb)
						{
							var kitGetter = new WcfMasterToolParentChildGetter(logInfo.DbConnection);
							var existingKitComponents = kitGetter.FilterByParentId(update.Id);
							// An existing component counts as removed when it is unique against
							// every new entry, meaning no new entry matches it.
							foreach (var existingComponent in existingKitComponents.Where(ot => update.KitTemplate.All(nt => nt.IsUnique(ot))).ToList())
							{
								events.Add(MasterToolParentChildLogBuilder.Removed(logInfo.LogTime, logInfo.EmployeeId, existingComponent.ParentId, existingComponent.ChildId, existingComponent.LocationGenericsId));
							}

							//We don't need to keep track of original previous master tool, because each is found by calling IsUnique()
							foreach (var kitTool in update.KitTemplate)
							{
								// Each new entry is compared with its matching existing component,
								// or with null when it has none.
								events.AddRange(MasterToolParentChildChangeLogger.LogChanges(kitTool, existingKitComponents.FirstOrDefault(ot => !ot.IsUnique(kitTool)), logInfo));
							}
							foreach (var eventLog in events)
							{
								eventLogDb.AddEventLog(eventLog);
							}

							mRecordedEvents.AddRange(events);
						}

						// The template is replaced wholesale: every stored component for this
						// parent is deleted and the new list is inserted.
						masterKitDb.DeleteByParentId(update.Id);
						masterKitDb.Add(update.KitTemplate.ToList());

						//toolDb update has to occur after masterKitDb has been updated
						if (mIsDeviceWithDb)
						{
							// Each active tool of this master tool gets a change update with all
							// optional fields null and is run through ToolChangeUpdater for this
							// device location; that updater's change logs are written, and both
							// those logs and its recorded events are added to RecordedEvents.
							var tools = new ToolsDb(logInfo.DbConnection, false).GetActiveIdForMasterToolId(update.Id).Select(id => new WcfToolChangeUpdate(id, null, null, null, null, null, null, null, null, null, null, null)).ToList();
							var toolUpdater = new ToolChangeUpdater(tools, new EventLogInfo() {DeviceLocationId = mDeviceLocationId}, mUdfCache);
							toolUpdater.ManageUpdate(logInfo);
							var changeLogs = toolUpdater.LogChanges(logInfo);
							foreach (var eventLog in changeLogs)
							{
								eventLogDb.AddEventLog(eventLog);
							}
							mRecordedEvents.AddRange(changeLogs);
							mRecordedEvents.AddRange(toolUpdater.RecordedEvents);
						}

						if (mIsServiceDb)
						{
							var pendUpdator = new PendingUpdateDb(logInfo.DbConnection);
							// Devices are told that this kit's parent-child links changed.
							pendUpdator.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MasterToolParentChild, update.Id, logInfo.LogTime));
						}

					}
				}

				// Also covers the monitors deleted by deactivation above; on other databases they
				// are not applied here.
				if (update.ToolQuantityMonitors != null && mIsServiceDb)
				{
					mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(update.ToolQuantityMonitors);
					mQtyMonitorUpdater.ManageUpdate(logInfo);
					// Pending updates and change logs are produced after the monitors are written.
					mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
					var changeLogs = mQtyMonitorUpdater.LogChanges(logInfo);
					
					foreach (var eventLog in changeLogs)
					{
						eventLogDb.AddEventLog(eventLog);
					}
					mRecordedEvents.AddRange(changeLogs);
				}

				if (update.MasterToolData != null)
				{
					// Data is only stored on a service database or a device with its own database.
					if (mIsServiceDb || mIsDeviceWithDb)
					{
						if (mPreviousItem == null)
						{
							// A new master tool's data row takes the update's id.
							update.MasterToolData.MasterToolId = update.Id;
						}
						var previousMasterToolData = masterToolDataGetter.GetByPrimaryKey(update.Id);
						// Data whose values are all empty is deleted instead of stored; otherwise
						// it is added or updated depending on whether a row already exists.
						if (update.MasterToolData.AllValuesEmpty)
						{
							masterToolDataDb.Delete(update.Id);
						}
						else if (previousMasterToolData == null)
						{
							masterToolDataDb.Add(update.MasterToolData);
						}
						else
						{
							masterToolDataDb.Update(update.MasterToolData);
						}

						//It does not make sense to make WcfPendingUpdates for device dbs.
						//Only one service knows about the devices that care about these pending updates.
						if (mIsServiceDb)
						{	
							pendingUpdatesDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MasterToolData, update.Id, now));
							var changeLogs = MasterToolsDataChangeLogger.LogChanges(update.MasterToolData, previousMasterToolData, logInfo);
							changeLogs.ForEach(log => eventLogDb.AddEventLog(log));
							mRecordedEvents.AddRange(changeLogs);
						}
					}
				}

				//Device change updates are caused within ToolChangeUpdater
				if (mIsServiceDb)
				{
					// Queued for every update on a service database, even when the update carries
					// no master tool record.
					pendingUpdatesDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.MasterTool, update.Id, now));

					if (update.MasterTool != null)
					{
						// Changes are logged against the stored record read before the write,
						// which is null for a new master tool.
						var changeLogs = MasterToolChangeLogger.LogChanges(update.MasterTool, mPreviousItem, logInfo, GetUserDefinedFields(logInfo.DbConnection));
						foreach (var eventLog in changeLogs)
						{
							eventLogDb.AddEventLog(eventLog);
						}

						mRecordedEvents.AddRange(changeLogs);
					}
				}
			}
		}
	}
}
