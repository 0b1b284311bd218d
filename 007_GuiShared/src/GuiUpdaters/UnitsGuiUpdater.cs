/*
 * Carries one unit through the shared GUI updater steps. UnitUpdater applies it locally,
 * UnitUpdate sends it to the service, and UnitUpdateEvent publishes its Id. Update is a public
 * field, so outside code can also replace it.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class UnitsGuiUpdater : AbstractGuiUpdater
    {
        public WcfUnit Update;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UnitsGuiUpdater;

        public UnitsGuiUpdater(WcfUnit update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UnitUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<UnitUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's returned unit replaces the field, so reads after this use the
            // service's copy.
            Update = info.ServiceInterface.UnitUpdate(Update);
        }
    }
}
