/*
 * Carries one work order white list update through the shared GUI updater steps.
 * WorkOrderWhiteListUpdater applies it locally, and WorkOrderWhiteListUpdate sends it to the
 * service, whose returned copy is kept.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class WorkOrderWhiteListGuiUpdater : AbstractGuiUpdater
    {
        private WcfWorkOrderWhiteListUpdate mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.WorkOrderWhiteListGuiUpdater;

        public WorkOrderWhiteListGuiUpdater(WcfWorkOrderWhiteListUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new WorkOrderWhiteListUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The event carries a fixed 0 rather than anything taken from the update, so listeners
            // learn only that the list changed.
            eventAggregator.GetEvent<WorkOrderWhiteListUpdatedEvent>().Publish(0);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.WorkOrderWhiteListUpdate(mUpdate);
        }
    }
}
