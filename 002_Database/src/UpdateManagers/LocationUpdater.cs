using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
	public class LocationUpdater : IDbUpdateManager
	{
		public List<int> UpdatedToolIds => mModifiedToolLogs.Select(t => t.ID).Distinct().ToList();

		public ConditionLocations ConditionLocation { get; } = ConditionLocations.Post |
															   ConditionLocations.BeforeTran |
															   ConditionLocations.ClientSide |
															   ConditionLocations.Insidetran;
		private readonly WcfLocationUpdate mUpdate;
		private readonly List<WcfEventLog> mModifiedToolLogs = new List<WcfEventLog>();
		private readonly List<WcfEventLog> mModifiedLocationFavoritesLogs = new List<WcfEventLog>();
		private WcfLocation mPreviousItem;
		private WcfConfig mPreviousConfig;
		private readonly bool mIsServiceDb;
		private readonly bool mIsDevice;
		private readonly IUserDefinedFieldCacheProvider mUdfCache;
		private ToolQuantityMonitorUpdater mQtyMonitorUpdater;
		
		private int? mLocationParentId;
		private int GetLocationParentId(System.Data.Common.DbConnection dbConnection)
		{
			if (!mLocationParentId.HasValue)
				mLocationParentId = new LocationTreeDb(dbConnection).GetParentLocationLoggingForLocationId(mUpdate.Location.Id);

			return mLocationParentId.Value;
		}

		public LocationUpdater(WcfLocationUpdate update, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache, bool isDevice = false)
		{
			mUpdate = update;
			mIsServiceDb = isServiceDb;
			mIsDevice = isDevice;
			mUdfCache = udfCache;
		}

		public string GetUpdateType()
		{
			return nameof(LocationUpdater);
		}

		public string GetUpdateInfo()
		{
			return mUpdate?.LogInfo() ?? "(Empty)";
		}

		public string GetPreviousInfo()
		{
			return mPreviousItem?.LogInfo() ?? "(Empty)";
		}

		public List<WcfEventLog> LogChanges(LogInfo logInfo)
		{
			var locParentId = GetLocationParentId(logInfo.DbConnection);
			var returnVal = LocationChangeLogger.LogChanges(mUpdate.Location, mPreviousItem, locParentId, logInfo);

			if (mUpdate.Configuration != null)
				returnVal.AddRange(ConfigChangeLogger.LogChanges(mUpdate.Configuration, mPreviousConfig, logInfo, mUpdate.Location.Id, locParentId));

			returnVal.AddRange(mModifiedToolLogs);

			if (mQtyMonitorUpdater != null)
				returnVal.AddRange(mQtyMonitorUpdater.LogChanges(logInfo));

			returnVal.AddRange(mModifiedLocationFavoritesLogs);

			return returnVal;
		}

		public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

		public List<ValidationError> Validate(LogInfo logInfo)
		{
			return WcfLocationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, false);
		}

		/// <summary>
		/// Order matters: deactivation cleanup runs before locationsDb.Update, the tree move,
		/// contact, config, profiles and favorites. It sets Configuration, profile lists,
		/// AuditTypeIds, ToolQuantityMonitors and LocationFavoriteIds on mUpdate so the shared
		/// steps below apply the deletions.
		/// </summary>
		public void ManageUpdate(LogInfo logInfo)
		{
			var locationsDb = new LocationDb(logInfo.DbConnection, mIsServiceDb);
			var locGetter = new WcfLocationGetter(logInfo.DbConnection, null, null);
			var locTreeDb = new LocationTreeDb(logInfo.DbConnection);

			if (!mIsServiceDb)
			{
				if (mUpdate.Location.Tag != null)
					locationsDb.ClearTagNotAssignedToLocation(mUpdate.Location.Id, mUpdate.Location.Tag);

				locationsDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Location.Id, mUpdate.Location.CustomerId);
			}

			// mPreviousItem is read before any write so LogChanges and GetPreviousInfo can compare
			// against the stored state. A null here means the location is new and is added, not
			// updated.
			mPreviousItem = locGetter.GetByPrimaryKey(mUpdate.Location.Id);
			if (mPreviousItem == null)
			{
				locationsDb.Add(mUpdate.Location);

				if (mUpdate.Configuration != null)
					mUpdate.Configuration.LocationId = mUpdate.Location.Id;

				locTreeDb.AddSelfRelation(mUpdate.Location.Id);
			}
			else
			{
				if (mUpdate.Location.Deactivated)
				{
					// Cleanup runs only on the transition from active to deactivated. Re-sending
					// an already deactivated location skips it, but the tool deactivation block
					// below still runs.
					if (!mPreviousItem.Deactivated)
					{
						//Delete the location's associations here since we don't send delete updates to update managers

						// 1. Configuration (ConfigId is the same as LocationId)
						mUpdate.Configuration = new WcfConfig
						{
							LocationId = mUpdate.Location.Id,
							Delete = true
						};

						// 2. EmployeeLocationProfiles
						// 3. GroupsLocationsProfiles
						mUpdate.EmployeeProfiles = new List<WcfProfileRelation>(0);
						// Empty lists, not null, so the profile and audit steps below still run
						// and replace the existing relations with nothing. A null would skip those
						// steps.
						mUpdate.GroupProfiles = new List<WcfProfileRelation>(0);

						// 4. AuditTypesLocations
						mUpdate.AuditTypeIds = new List<int>(0);

						// 5. LocationsContacts
						if (mPreviousItem.ContactId != null)
						{
							// Id2 = -1 records the contact as cleared. ContactId is then nulled so
							// the later contact check sees a change from the old contact.
							new LocationsContactsDb(logInfo.DbConnection).Add(new WcfIdRelation
							{
								Id1 = mUpdate.Location.Id,
								Id2 = -1
							});
						}

						mUpdate.Location.ContactId = null;

						// 6. Notifications
						var deletedNotifications = new NotificationsDb(logInfo.DbConnection, mIsServiceDb).DeleteForLocation(mUpdate.Location.Id,
							mIsServiceDb);
						// Notification change logs are written only on the service DB. On the
						// client the notifications are deleted without event entries.
						if (deletedNotifications.Count > 0 && mIsServiceDb)
						{
							var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
							foreach (var deletedNotification in deletedNotifications)
							{
								var logEntries = NotificationChangeLogger.LogChanges(deletedNotification, null, logInfo);
								foreach (var log in logEntries)
								{
									eventLogDb.AddEventLog(log);
								}

								RecordedEvents.AddRange(logEntries);
							}
						}

						// 7. DeviceLink -- Device updater is skipped when InventoryLocation (location on client) is deactivated, need to update tool, set deactivated, and set pocketId back to null.
						//	- When a device is 'deactivated', the tool associated with that device is also deactivated (so the device will no longer appear on the detail pane for that tool)
						//	- PocketId is set to null for all tools in a device that is deactivated (no need to return those tools)
						var deviceLink = new WcfDeviceGetter(logInfo.DbConnection, null, null).GetByInventoryLocationId(mUpdate.Location.Id);
						if (deviceLink != null)
						{
							//	- When a device is 'deactivated', the tool associated with that device is also deactivated (so the device will no longer appear on the detail pane for that tool)
							if (deviceLink.ToolId != null)
							{
								var tool = new WcfToolGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(deviceLink.ToolId.Value);
								if (tool != null)
								{
									tool.Deactivated = true;
									new ToolUpdater(new WcfToolUpdate
									{
										ToolID = tool.ID,
										Tool = tool
									}, mUdfCache, mIsServiceDb).ManageUpdate(logInfo);
								}
							}

							//	- PocketId is set to null for all tools in a device that is deactivated (no need to return those tools)
							new WcfToolGetter(logInfo.DbConnection, null, null).FilterByDeviceLocationId(deviceLink.InventoryLocationId).Where(t => t.PocketID != null).ToList()
								.ForEach(t =>
								{
									// The log is built before PocketID is cleared so it records
									// the old pocket id as the previous value.
									mModifiedToolLogs.Add(ToolLogBuilder.PocketIdChanged(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.PocketID, null,
										t.HomeLocationID, GetLocationParentId(logInfo.DbConnection), null, deviceLink.InventoryLocationId));

									t.PocketID = null;
									// Each tool goes through ToolUpdater instead of a direct DB
									// write, so the tool update rules run. Only the log built
									// above is collected here.
									new ToolUpdater(new WcfToolUpdate { ToolID = t.ID, Tool = t }, mUdfCache, mIsServiceDb).ManageUpdate(logInfo); // Don't send update back down to client
								});

							if (mIsServiceDb)
							{
								new ToolsInProcessDb(logInfo.DbConnection).UpdateLocationIdAndClearCompartmentByLocationId(mUpdate.Location.Id, GetLocationParentId(logInfo.DbConnection));
							}
						}

						// 8. ScheduledReports
						new ScheduledReportDb(logInfo.DbConnection, mIsServiceDb).DeleteForLocationId(mUpdate.Location.Id);

						// 8. LocationFavorites
						mUpdate.LocationFavoriteIds = null; //Noone saw it, so just remove it before the update.

						var allLocationFavorites = new WcfLocationsFavoritesGetter(logInfo.DbConnection, null, null).GetAll();

						// 8.1 Remove any of this location's favorites (delete by first location ID)
						var deleteFavs = allLocationFavorites.Where(fav => fav.Id1 == mUpdate.Location.Id).ToList();
						var locationsFavDb = new LocationsFavoritesDb(logInfo.DbConnection);

						// Id2 = -1 deletes every favorite whose first id is this location. The -1
						// pattern is used the same way for the second-id delete below.
						if (deleteFavs.Count > 0)
							locationsFavDb.Delete(new WcfIdRelation { Id1 = mUpdate.Location.Id, Id2 = -1 });

						// 8.2 Remove any instances of this location being a favorite for other locations (delete by second ID)
						if (!mIsDevice)
						{
							// allLocationFavorites was read before the first-id delete, so this
							// list is built from the state before any removal.
							var deleteFavAsSecondItem = allLocationFavorites.Where(fav => fav.Id2 == mUpdate.Location.Id).ToList();
							if (deleteFavAsSecondItem.Count > 0)
							{
								locationsFavDb.Delete(new WcfIdRelation
								{
									Id1 = -1,
									Id2 = mUpdate.Location.Id
								});

								// need to send down updates b/c the client might have been sent all locations with this one as a a favorite when the favorite was added.
								if (mIsServiceDb)
								{
									var pendUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
									deleteFavAsSecondItem.ForEach(fav =>
									{
										// Each location that had this one as a favorite is
										// re-sent, so devices drop the stale favorite from their
										// copy.
										pendUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location, fav.Id1,
											logInfo.LogTime));
									});

									// send deactivated location down w/o favorites (since they were all deleted)
									new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location,
										mUpdate.Location.Id, logInfo.LogTime));

									// do event log for deleted favorites
									mModifiedLocationFavoritesLogs.AddRange(deleteFavAsSecondItem.Select(fav => LocationsFavoritesLogBuilder.Deleted(logInfo.EmployeeId,
										fav.Id1, locTreeDb.GetParentLocationLoggingForLocationId(fav.Id1), fav.Id2, logInfo.LogTime)));
								}
							}
						}

						// 9. Location Tree stuff
						if (!mPreviousItem.LocationType.IsLeafOnly())
						{
							// For an OrgLocation, its children move up one level before home locations
							// migrate to the parent.
							if (mPreviousItem.LocationType == LocationTypes.OrgLocation)
							{
								locTreeDb.MoveChildrenUpOneLevel(mUpdate.Location.Id);
							}
							if (!mIsDevice)
							{
								// Looked up after MoveChildrenUpOneLevel. The comment's claim that
								// this is never null depends on the tree always giving a non-leaf
								// node a parent.
								var parentLocId = locGetter.GetByChildLocationId(mUpdate.Location.Id).Id; // Can't be null since this node has a parent

								if (mIsServiceDb)
								{
									RecordedEvents.AddRange(new EmployeeDb(logInfo).MigrateEmployeeHomeLocations(mUpdate.Location.Id,
										parentLocId));

									RecordedEvents.AddRange(new GroupDb(logInfo).MigrateGroupHomeLocations(mUpdate.Location.Id,
										parentLocId));

									// ToolHome with id 1 is queued for all active devices, the
									// same call used after a non-leaf tree move.
									new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.ToolHome,
										1,
										logInfo.LogTime));
								}
								else
								{
									// Client:
									new EmployeeDb(logInfo.DbConnection, mIsServiceDb).MigrateEmployeeHomeLocations(mUpdate.Location.Id,
										parentLocId);

									new GroupDb(logInfo.DbConnection, mIsServiceDb).MigrateGroupHomeLocations(mUpdate.Location.Id,
										parentLocId);
								}
							}
						}

						// 10.  Delete Quantity Monitors associated to this location and its children and add empty list to the WcfLocationUpdate
						var qtyMonitorsDb = new ToolQuantityMonitorsDb(logInfo.DbConnection);
						// Only monitors whose LocationID is exactly this location are deleted,
						// even though the query returns monitors for children too. The
						// marked-deleted array becomes ToolQuantityMonitors, so the quantity
						// monitor step applies the deletes. That step runs only on the service DB.
						var qtyMonitors = qtyMonitorsDb.GetListOfAllForLocation(mUpdate.Location.Id)
							.Where(qm => qm.LocationID == mUpdate.Location.Id).ToList();
						qtyMonitors.ForEach(qm => qm.Delete());
						mUpdate.ToolQuantityMonitors = qtyMonitors.ToArray();

						// 11. Clear out pending updates for this location (if it IS a device inv loc), or for any locations that this location is the target device inv loc for (if it ISN'T a device inv loc)
						if (mIsServiceDb && deviceLink != null)
						{
							Log.Write("Deleting pending updates for deactivated device location");
							var pendUpdate = new PendingUpdateDb(logInfo.DbConnection);
							pendUpdate.DeleteAllForTargetDeviceLocationId(mUpdate.Location.Id);
							pendUpdate.Add(new WcfPendingUpdate(PendingUpdateTypes.LocationDeactivation, 0, mUpdate.Location.Id,
								logInfo.LogTime, mUpdate.Location.Id));
						}
					}

					// This runs after the cleanup so tools are deactivated once their links are
					// gone. It is not gated by the previous Deactivated state.
					if (mUpdate.DeactivateToolsOfDeactivatedDevice) // This would be true if you deactivated a device location and a tool with that device was INVENTORY
					{
						// Tools (deactivated AFTER the other things, so all the associated info is removed)
						new WcfToolGetter(logInfo.DbConnection, null, null).FilterByLocationId(mUpdate.Location.Id, false).ForEach(t =>
						{
							t.Deactivated = true;
							new ToolUpdater(new WcfToolUpdate
							{
								ToolID = t.ID,
								Tool = t
							}, mUdfCache, mIsServiceDb).ManageUpdate(logInfo);

							// The log is added after ManageUpdate, so a throwing tool update
							// leaves no log entry.
							mModifiedToolLogs.Add(ToolLogBuilder.Deactivated(logInfo.LogTime, logInfo.EmployeeId, t.ID, t.HomeLocationID, GetLocationParentId(logInfo.DbConnection)));
						});
					}
				}

				locationsDb.Update(mUpdate.Location);
			}

			#region Tree position code

			// oldParentId is assigned inside the condition. It holds the current parent id, or
			// null when the location has no parent row.
			int? oldParentId;
			if (mUpdate.ParentId.HasValue)
			{
				var parentLocation = locGetter.GetByChildLocationId(mUpdate.Location.Id);
				if ((oldParentId = parentLocation?.Id) != mUpdate.ParentId)
				{
					// On the client a missing parent is replaced by a temporary Area. On the
					// service nothing is inserted, and a non-leaf move then throws at the parent
					// check below.
					if (locGetter.GetByPrimaryKey(mUpdate.ParentId.Value) == null)
					{
						HandleMissingLocationTreeParentReference(locationsDb, locTreeDb, mUpdate.ParentId.Value);
					}

					var isLeaf = mUpdate.Location.LocationType.IsLeafOnly();
					if (mUpdate.Location.LocationType.IsDevice())
					{
						var deviceLink = new WcfDeviceGetter(logInfo.DbConnection, null, null).GetByInventoryLocationId(mUpdate.Location.Id);
						var toolId = deviceLink?.ToolId;
						if (toolId != null)
						{
							var tool = new WcfToolGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(toolId.Value);
							// tool is not null-checked. A device whose ToolId points at a missing
							// tool would throw here.
							tool.HomeLocationID = mUpdate.ParentId.Value;
							new ToolsDb(logInfo.DbConnection, mIsServiceDb).Update(tool);
						}
						else if (mIsServiceDb)
						{
							Log.Write(Log.Type.Error, "Expected device to have tool id entry on the service and it did not");
						}
					}

					// Leaf locations skip the circular, deactivated and type checks and are moved
					// directly. Non-leaf moves are skipped entirely on devices.
					if (isLeaf)
					{
						locTreeDb.MoveLeaf(mUpdate.Location.Id, mUpdate.ParentId.Value);
					}
					else if (!mIsDevice)
					{
						// The circular check runs before any tree write, so a rejected move leaves
						// the tree unchanged.
						if (locTreeDb.IsNewParentCircularReference(mUpdate.Location.Id, mUpdate.ParentId.Value))
							throw new ArgumentException("Cannot create circular reference in location tree", nameof(mUpdate.ParentId));

						var parentLoc = locGetter.GetByPrimaryKey(mUpdate.ParentId.Value);

						if (parentLoc == null)
							throw new ArgumentException("Requested parent id does not exist");
						if (parentLoc.Deactivated)
							throw new ArgumentException("Requested parent is deactivated");

						var childLoc = locGetter.GetByPrimaryKey(mUpdate.Location.Id);

						if (!childLoc.LocationType.IsParentTypeValid(parentLoc.LocationType))
							throw new ArgumentException($"Requested parent type {parentLoc.LocationType} is not valid parent for child type {childLoc.LocationType}");

						locTreeDb.MoveSubTree(mUpdate.Location.Id, mUpdate.ParentId.Value);
					}

					if (mIsServiceDb)
					{
						if (!isLeaf)
						{
							// If Area or sublocation need to update all devices.
							new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.ToolHome, 1,
								logInfo.LogTime));
						}

						var eventLog = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
						if (oldParentId != null)
						{
							// Parent removal is logged only when there was a previous parent. The
							// new-parent entry is always logged.
							var logEntry = LocationLogBuilder.ParentRemoved(logInfo.LogTime, logInfo.EmployeeId,
								mUpdate.Location.Id, oldParentId.Value, 1 /* This parent change is always 1 directionally */);

							RecordedEvents.Add(logEntry); // Send the updates back to the client

							eventLog.AddEventLog(logEntry); // Log to event log after we've sent it back to the client.
						}

						var corEventLog = LocationLogBuilder.ParentAdded(logInfo.LogTime, logInfo.EmployeeId,
							mUpdate.Location.Id, mUpdate.ParentId.Value, 1 /* This parent change is always 1 directionally */);

						RecordedEvents.Add(corEventLog);

						eventLog.AddEventLog(corEventLog); // So client can log it
					}
				}
			}
			#endregion

			// For a new location mPreviousItem is null, so the relation is written whenever the
			// new ContactId is non-null. A null ContactId writes nothing, because null equals
			// null.
			if (mPreviousItem?.ContactId != mUpdate.Location.ContactId)
			{
				// In the case that this is client and the client has a new location, but not a new contact, this cause the location to error before we get the updates back from the service
				// and prior to that, the check from the service occurs on a stale location. Since the set of location roles will come soon, assume the contact will be set after this location
				var isNewContact = true;
				if (!mIsServiceDb)
				{
					if (mUpdate.Location.ContactId != null)
					{
						// On the client the relation is written only if the employee already
						// exists locally. Otherwise it is left for the LocationsRoles update from
						// the service.
						isNewContact = new EmployeeDb(logInfo.DbConnection, mIsServiceDb).GetById(mUpdate.Location.ContactId.Value) != null;
					}
				}

				if (isNewContact)
				{
					new LocationsContactsDb(logInfo.DbConnection).Add(new WcfIdRelation
					{
						Id1 = mUpdate.Location.Id,
						Id2 = mUpdate.Location.ContactId ?? -1
					});
				}

				if (mIsServiceDb)
				{
					new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.LocationsRoles, mUpdate.Location.Id,
						logInfo.LogTime));
				}
			}

			if (mUpdate.Configuration != null)
			{
				var configDb = new ConfigDb(logInfo.DbConnection);

				// The previous config is read before writing so LogChanges can diff against it.
				mPreviousConfig =
					new WcfConfigGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(mUpdate.Location.Id);

				if (mUpdate.Configuration.Delete)
					configDb.Delete(mUpdate.Location.Id);
				else if (mPreviousConfig == null)
					configDb.Add(mUpdate.Configuration);
				else
					configDb.Update(mUpdate.Configuration);
			}

			if (mUpdate.EmployeeProfiles != null)
			{
				var eLpDb = mIsServiceDb
					? new EmployeeLocationProfilesDb(logInfo)
					: new EmployeeLocationProfilesDb(logInfo.DbConnection);

				RecordedEvents.AddRange(
					eLpDb.UpdateEmployeeProfilesForLocation(mUpdate.Location.Id, mUpdate.EmployeeProfiles.ToArray()));
			}

			if (mUpdate.GroupProfiles != null)
			{
				var eLpDb = mIsServiceDb
					? new GroupsLocationsProfilesDb(logInfo)
					: new GroupsLocationsProfilesDb(logInfo.DbConnection);

				RecordedEvents.AddRange(
					eLpDb.UpdateGroupProfilesForLocation(mUpdate.Location.Id, mUpdate.GroupProfiles.ToArray()));
			}

			if (mUpdate.AuditTypeIds != null)
			{
				var eLpDb = mIsServiceDb
					? new AuditTypesLocationsDb(logInfo)
					: new AuditTypesLocationsDb(logInfo.DbConnection);

				RecordedEvents.AddRange(eLpDb.UpdateAuditTypesForLocation(mUpdate.Location.Id, mUpdate.AuditTypeIds.ToArray()));
			}

			// Quantity monitors are applied only on the service DB. On the client
			// mQtyMonitorUpdater stays null and LogChanges skips it.
			if (mUpdate.ToolQuantityMonitors != null && mIsServiceDb)
			{
				mQtyMonitorUpdater = new ToolQuantityMonitorUpdater(mUpdate.ToolQuantityMonitors);
				mQtyMonitorUpdater.ManageUpdate(logInfo);
				mQtyMonitorUpdater.CreatePendingUpdates(logInfo);
			}

			#region Location Favorites Code
			// Favorites are diffed by set difference: old minus new is deleted, new minus old is
			// added. For example, old {2,3} and new {3,4} deletes 2 and adds 4. An empty list
			// deletes all of them.
			if (mUpdate.LocationFavoriteIds != null)
			{
				var oldFavoritesLocationIds = new WcfLocationsFavoritesGetter(logInfo.DbConnection, null, null)
					.FilterByLocationId(mUpdate.Location.Id)
					.Select(fav => fav.Id2)
					.ToList();
				if (mIsServiceDb)
				{
					// don't send log for favorites if client is migrating, locations will need to be re-sent anyway
					var logs = LocationsFavoritesChangeLogger.LogChanges(mUpdate.LocationFavoriteIds, mUpdate.Location.Id,
						GetLocationParentId(logInfo.DbConnection), oldFavoritesLocationIds, logInfo);
					mModifiedLocationFavoritesLogs.AddRange(logs);
				}

				var locFavDb = new LocationsFavoritesDb(logInfo.DbConnection);

				oldFavoritesLocationIds.Except(mUpdate.LocationFavoriteIds)
					.ToList()
					.ForEach(deletedFavId =>
					{
						locFavDb.Delete(new WcfIdRelation
						{
							Id1 = mUpdate.Location.Id,
							Id2 = deletedFavId
						});
					});

				mUpdate.LocationFavoriteIds.Except(oldFavoritesLocationIds)
					.ToList()
					.ForEach(addedFavId =>
					{
						locFavDb.Add(new WcfIdRelation
						{
							Id1 = mUpdate.Location.Id,
							Id2 = addedFavId
						});
					});

				if (mIsServiceDb)
				{
					new PendingUpdateDb(logInfo.DbConnection).UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Location,
							mUpdate.Location.Id,
							logInfo.LogTime));
				}
			}
			#endregion
		}

		/// <summary>
		/// On the service DB this does nothing. The missing parent is then handled by the checks in
		/// the tree move.
		/// </summary>
		private void HandleMissingLocationTreeParentReference(LocationDb locDb, LocationTreeDb locTreeDb, int locId)
		{
			if (!mIsServiceDb)
			{
				// If this is the client, just insert a temporary location so the rest of the requests can succeed.
				//	When the requests come from the service, the temporary location will be updated to the real location
				Log.Write("Inserting temporary location for parent");
				// The placeholder is an OrgLocation, so it can hold children of any type. A later update
				// from the service with this id overwrites it.
				locDb.Add(new WcfLocation(LocationTypes.OrgLocation)
				{
					Id = locId,
					Name = GetTempLocationName(locId)
				});
				// Id1 = -1 gives the temporary parent a tree row with no parent of its own.
				locTreeDb.Add(new WcfIdRelation
				{
					Id1 = -1,
					Id2 = locId
				});
			}
		}

		/// <summary>
		/// Produces the placeholder name, e.g. 42 gives "Temp42".
		/// </summary>
		public static string GetTempLocationName(int locationId)
		{
			return $"Temp{locationId}";
		}
	}
}
