/*
 * Stores a location-contact relation locally through LocationContactUpdater and raises the
 * location update event. There is no service path: InternalUpdateToService throws
 * NotSupportedException.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class LocationContactGuiUpdater : AbstractGuiUpdater
    {
        public WcfIdRelation Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationContactGuiUpdaterBase;

        public LocationContactGuiUpdater (WcfIdRelation update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationContactUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Only Id1 of the relation is published, and it goes out through the location event.
            eventAggregator.GetEvent<LocationUpdateEvent>().Publish(Update.Id1);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }
    }
}
