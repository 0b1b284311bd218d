/*
 * Applies one device drawer sync record to the local database through DeviceDrawerSyncUpdater and
 * announces it by device location. There is no service path: InternalUpdateToService throws
 * NotSupportedException.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class DeviceDrawerSyncGuiUpdater : AbstractGuiUpdater
    {
        private WcfDeviceDrawerSyncInfo mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceDrawerSyncGuiUpdater;

        public DeviceDrawerSyncGuiUpdater(WcfDeviceDrawerSyncInfo update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DeviceDrawerSyncUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The event is keyed by the record's DeviceLocationID, not by a drawer.
            eventAggregator.GetEvent<DeviceInventorySyncEvent>().Publish(mUpdate.DeviceLocationID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }
    }
}
