/*
 * Saves a generic location record locally through LocationGenericUpdater or sends it to the
 * service, then announces its id. The service's reply replaces Update, so hooks that run after
 * that call use the returned record.
 */
using Common;
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class LocationGenericGuiUpdater : AbstractGuiUpdater
    {
        public WcfLocationGeneric Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationGenericGuiUpdaterBase;

        public LocationGenericGuiUpdater (WcfLocationGeneric update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationGenericUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The id is read from Update at call time, so it reflects any service reply already
            // received.
            eventAggregator.GetEvent<LocationGenericUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Update = info.ServiceInterface.LocationGenericUpdate(Update);
        }
    }
}
