/*
 * Writes a device update to the local database through DeviceUpdater and announces the device's
 * inventory location. The serial number, admin flag and user-defined field cache are set at
 * construction and only read afterwards. Sending to the service is not supported and throws.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class DeviceGuiUpdater : AbstractGuiUpdater
    {
        private readonly WcfDeviceUpdate mUpdate;
        private readonly string mSerialNumber;
        private readonly bool mIsAdminClient;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DeviceGuiUpdater;
        
        public DeviceGuiUpdater(WcfDeviceUpdate update, string mySerialNumber, bool isAdminClient, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdate = update;
            mIsAdminClient = isAdminClient;
            mSerialNumber = mySerialNumber;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The arguments are in a different order from the constructor: the serial number comes
            // before the cache, and the admin flag is last.
            return new DeviceUpdater(mUpdate, mSerialNumber, mUdfCache, false, mIsAdminClient);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers get the device's InventoryLocationId, so they react by location rather
            // than by device.
            eventAggregator.GetEvent<DeviceUpdateEvent>().Publish(mUpdate.Device.InventoryLocationId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }
    }
}
