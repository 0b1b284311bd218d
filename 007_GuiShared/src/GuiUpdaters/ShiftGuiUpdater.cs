/*
 * Carries one shift through the shared GUI updater steps. ShiftUpdater applies it locally,
 * ShiftUpdate sends it to the service, and ShiftUpdateEvent publishes its Id.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ShiftGuiUpdater : AbstractGuiUpdater
    {
        public WcfShift Update { get; private set; }
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ShiftGuiUpdater;

        public ShiftGuiUpdater(WcfShift update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new ShiftUpdater(Update);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ShiftUpdateEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Update is replaced with the service's result, so the public Update property and the
            // Id published later reflect the service's copy.
            Update = info.ServiceInterface.ShiftUpdate(Update);
        }
    }
}
