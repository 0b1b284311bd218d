/*
 * Holds a single-location updater and a batch updater. The single one writes a location change
 * locally through LocationUpdater or sends it to the service, then announces the location and any
 * tools the local write touched. When the change comes from a device and would deactivate that
 * device's own location, ManageUpdate asks for a shutdown instead of normal processing. The batch
 * one only sends a list to the service; its Execute returns null and its local and event hooks
 * throw NotSupportedException.
 */
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class LocationGuiUpdater : AbstractGuiUpdater
    {
        private readonly bool mIsCalledFromDevice;
        private readonly int mMatchingDeviceLocationId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// GetUpdater sets this field and FireEvents reads it for the changed tool ids, so
        /// FireEvents depends on GetUpdater having run first.
        /// </summary>
        private LocationUpdater mUpdater;

        public WcfLocationUpdate Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationGuiUpdater;

        public LocationGuiUpdater(WcfLocationUpdate update, bool isCalledFromDevice, IUserDefinedFieldCacheProvider udfCache, int matchingDeviceLocationId = -2)      //-2 = No match
        {
            mIsCalledFromDevice = isCalledFromDevice;
            Update = update;
            mMatchingDeviceLocationId = matchingDeviceLocationId;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new LocationUpdater(Update, false, mUdfCache, mIsCalledFromDevice);
            return mUpdater;
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
            // Example: called from a device with matching id 12, an update for location 12 with
            // Deactivated set takes this branch. Location 13, or location 12 not deactivated, goes
            // to the base instead. A null Location makes the id comparison false. With the default
            // -2, the branch needs a location whose Id is -2.
            if (mIsCalledFromDevice && Update.Location?.Id == mMatchingDeviceLocationId && Update.Location.Deactivated)
            {
                Common.Log.Write("Rerouting location update that would have deactivated this device");
                // base.ManageUpdate is not called for this update; only the shutdown request is
                // published.
                eventAggregator.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.DeactivatedFromService, "LocationGuiUpdater", false, null));
            }
            else
            {
                base.ManageUpdate(logInfo, eventAggregator, saveEventLogs);
            }
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<LocationUpdateEvent>().Publish(Update.Location.Id);
            // With a non-null updater, tool events go out only when its UpdatedToolIds list has
            // items.
            if (mUpdater?.UpdatedToolIds.Count != 0)
            {
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdater.UpdatedToolIds);
            }
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // FirstOrDefault yields null when the service returns no items.
            Update = info.ServiceInterface.LocationUpdates(new System.Collections.Generic.List<WcfLocationUpdate>() { Update }).FirstOrDefault();
        }
    }

    public class LocationGuiUpdates : AbstractGuiUpdater
    {
        public System.Collections.Generic.List<WcfLocationUpdate> Updates { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationGuiUpdates;

        public LocationGuiUpdates(System.Collections.Generic.List<WcfLocationUpdate> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new System.NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new System.NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned list replaces Updates as a whole.
            Updates = info.ServiceInterface.LocationUpdates(Updates);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }
}
