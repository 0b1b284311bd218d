/*
 * Carries one template update through the shared GUI updater steps. A LocationTemplateUpdater
 * applies it locally, TemplateUpdate sends it to the service, and TemplateUpdateEvent publishes
 * its Id. Its condition location is LocationTemplateGuiUpdater.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class TemplateGuiUpdater : AbstractGuiUpdater
    {
        private WcfTemplateUpdate mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTemplateGuiUpdater;

        public TemplateGuiUpdater(WcfTemplateUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new LocationTemplateUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<TemplateUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The returned update replaces the held one, so the Id published afterwards is the
            // service's.
            mUpdate = info.ServiceInterface.TemplateUpdate(mUpdate);
        }
    }
}
