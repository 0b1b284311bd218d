using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// All work to sync sub-locations with service when resuming join service
    /// </summary>
    public class DeviceSubLocationSyncer
    {
        /// <summary>
        /// Get sub-locations to sync with service
        /// </summary>
        public WcfDeviceSubLocationSyncInfo GetSubLocationSyncInfo(DbConnection dbConnection, int locationId)
        {
            // Returns null when there is nothing to send, so callers can skip the service call.
            var locationGetter = new WcfLocationGetter(dbConnection);

            //query for any locations that still need to be synced
            List<int> locsToSync = new LocationTreeDb(dbConnection).GetListOfChildrenIds(locationId);
            if (locsToSync.Count == 0)
            {
                return null;
            }

            List<WcfDeviceLocationSyncInfo> localLocationInfo = new List<WcfDeviceLocationSyncInfo>();
            foreach (int childId in locsToSync)
            {
                var loc = locationGetter.GetByPrimaryKey(childId);
                // Deactivated sub-locations are not sent to the service.
                if (!loc.Deactivated)
                {
                    // The parent is looked up per child so each update carries the parent ID as it
                    // is now in the local DB.
                    int parentId = locationGetter.GetByChildLocationId(childId).Id;
                    var syncInfo = new WcfDeviceLocationSyncInfo
                    {
                        LocalLocationId = childId,
                        LocalParentId = parentId,
                        LocationUpdate = new WcfLocationUpdate
                        {
                            Location = locationGetter.GetByPrimaryKey(childId),
                            ParentId = parentId
                        }
                    };
                    localLocationInfo.Add(syncInfo);
                }
            }

            var subLocationSyncInfo = new WcfDeviceSubLocationSyncInfo
            {
                LocationId = locationId,
                SubLocations = localLocationInfo
            };
            // All children may be deactivated, so an empty list is also reported as null.
            return subLocationSyncInfo.SubLocations.Count > 0 ? subLocationSyncInfo : null;
        }

        /// <summary>
        /// Takes results from sub-location sync with service and remaps the rows in local DB to use the new IDs from service
        /// </summary>
        public void RemapSubLocations(DbConnection dbConnection, List<WcfDeviceLocationSyncInfo> remaps)
        {
            LocationDb locDb = new LocationDb(dbConnection, false);
            var locationGetter = new WcfLocationGetter(dbConnection);
            var preSyncHandler = new DevicePreServiceJoinPrepper();

            // Items are handled in order, and an earlier remap can change the LocalLocationId of a
            // later item, so the list is mutated while it is walked.
            foreach (WcfDeviceLocationSyncInfo remap in remaps)
            {
                int oldLocationId = remap.LocalLocationId;
                int newLocationId = remap.LocationUpdate.Location.Id;

                // Rows whose ID already matches the service ID are left alone.
                if (oldLocationId != newLocationId)
                {
                    //if there is an existing record with the same ID as the new ID we need to remap that first to something else
                    if (locationGetter.GetByPrimaryKey(newLocationId) != null)
                    {
                        // The target ID is taken by another local row, so that row moves to a free
                        // ID first; otherwise the remap would collide with it.
                        int nextLocationId = locDb.GetNextAvailableId();
                        preSyncHandler.LocationRemap(dbConnection, newLocationId, nextLocationId);
                        // If the displaced row is itself waiting to be remapped, its entry is
                        // pointed at its new local ID so the later remap still finds it.
                        WcfDeviceLocationSyncInfo extra = remaps.FirstOrDefault(r => r.LocalLocationId == newLocationId);
                        if (extra != null)
                        {
                            extra.LocalLocationId = nextLocationId;
                        }
                    }
                    preSyncHandler.LocationRemap(dbConnection, oldLocationId, newLocationId);
                }
            }
        }
    }
}
