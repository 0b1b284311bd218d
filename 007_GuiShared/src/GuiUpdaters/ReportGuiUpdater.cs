/*
 * Carries one report through the shared GUI updater steps. ReportUpdater writes it locally,
 * ReportUpdate sends it to the service, and ReportUpdateEvent publishes its Id. Outside code can
 * read the Update property, but only this class reassigns it.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ReportGuiUpdater : AbstractGuiUpdater
    {
        public WcfReport Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ReportGuiUpdater;

        public ReportGuiUpdater(WcfReport update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ReportUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ReportUpdateEvent>().Publish(Update.Id);            
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned report replaces Update, so callers that read Update afterwards see the
            // service's version.
            Update = info.ServiceInterface.ReportUpdate(Update);
        }
    }
}
