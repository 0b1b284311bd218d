/*
 * Writes location closure rows to the local database through LocationTreeUpdater and announces
 * that the location tree changed. There is no service path: InternalUpdateToService throws
 * NotSupportedException.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class LocationTreeGuiUpdater : AbstractGuiUpdater
    {
        WcfLocationClosure[] mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTreeGuiUpdaterBase;

        public LocationTreeGuiUpdater(WcfLocationClosure[] update)
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationTreeUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The payload is a fixed 0, not an id taken from the rows.
            eventAggregator.GetEvent<LocationTreeUpdateEvent>().Publish(0);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }
    }
}
