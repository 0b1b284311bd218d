/*
 * Sends a pocket change to the service for a device at another location instead of writing it to
 * the local database. No local updater is supplied, validation always passes and ManageUpdate does
 * nothing. The service call replaces the held pocket with the one it returns, and the pocket
 * update event carries that pocket's ID.
 */
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    public class PocketChangeRemoteUpdater : AbstractGuiUpdater
    {
        /// <summary>
        /// Not readonly because InternalUpdateToService overwrites it with the pocket the service
        /// returns.
        /// </summary>
        private WcfPocket mUpdate;

        private readonly int mDeviceLocationId;

        public override ConditionLocations ConditionLocation => ConditionLocations.UpdateToService_PocketChangeRemoteUpdater;

        public PocketChangeRemoteUpdater(WcfPocket update, int deviceLocationId)
        {
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return null;
        }

        public override List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The ID is read from mUpdate when this runs, so after the service call it comes from
            // the returned pocket.
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.PocketChangeUpdate(mUpdate, mDeviceLocationId);
        }

        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs) { }
    }
}
