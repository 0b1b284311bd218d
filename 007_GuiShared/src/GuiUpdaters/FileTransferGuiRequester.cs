/*
 * Asks the service to transfer files for one device location. On the local path it records the
 * request through a FileTransferRequestUpdater, and that updater's processed items feed the event.
 * Execute sends to the service only and returns null. GetUpdater must run before FireEvents,
 * because FireEvents reads mUpdater and only GetUpdater sets it.
 */
using Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class FileTransferGuiRequester : AbstractGuiUpdater
    {
        private readonly int mDeviceLocationId;

        /// <summary>
        /// Kept so FireEvents can publish what the updater actually processed.
        /// </summary>
        private FileTransferRequestUpdater mUpdater;

        public WcfFileTransferRequest Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.FileTransferGuiRequester;

        public FileTransferGuiRequester(WcfFileTransferRequest update, int deviceLocationId)
        {
            mDeviceLocationId = deviceLocationId;
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new FileTransferRequestUpdater(Update);
            return mUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Publishes the updater's ProcessedUpdates rather than Update.
            eventAggregator.GetEvent<FileTransferRequestUpdateEvent>().Publish(mUpdater.ProcessedUpdates.ToArray());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The device location id given at construction goes along with the request, and the
            // service's reply replaces Update.
            Update = info.ServiceInterface.DeviceFileTransferRequest(Update, mDeviceLocationId);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }
}
