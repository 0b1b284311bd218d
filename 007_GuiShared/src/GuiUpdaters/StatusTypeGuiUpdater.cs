/*
 * Carries one status type through the shared GUI updater steps. StatusTypeUpdater writes it to the
 * local database, StatusTypeUpdate sends it to the service, and StatusTypeUpdateEvent publishes
 * its Id.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class StatusTypeGuiUpdater : AbstractGuiUpdater
    {
        private WcfStatusType mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.StatusTypeGuiUpdater;

        public StatusTypeGuiUpdater(WcfStatusType update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new StatusTypeUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<StatusTypeUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service's returned status type replaces the held one, so anything read from it
            // afterwards, such as the published Id, comes from the service.
            mUpdate = info.ServiceInterface.StatusTypeUpdate(mUpdate);
        }
    }
}
