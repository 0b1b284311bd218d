/*
 * Carries one scheduled report through the shared GUI updater steps. ScheduledReportUpdater
 * applies it to the local database, ScheduledReportUpdate sends it to the service, and
 * ScheduledReportUpdateEvent publishes its Id.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ScheduledReportGuiUpdater : AbstractGuiUpdater
    {
        public WcfScheduledReport Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ScheduledReportGuiUpdater;

        public ScheduledReportGuiUpdater(WcfScheduledReport update)
        {
            Update = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ScheduledReportUpdateEvent>().Publish(Update.Id);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ScheduledReportUpdater(Update);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Update is swapped for the service's returned object, so the Id published later and
            // the public Update property both reflect what the service sent back.
            Update = info.ServiceInterface.ScheduledReportUpdate(Update);
        }
    }
}
