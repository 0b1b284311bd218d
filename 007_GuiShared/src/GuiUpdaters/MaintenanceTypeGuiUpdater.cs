/*
 * Saves one maintenance type locally through MaintenanceTypeUpdater or through the service, then
 * announces its id. The service returns the saved record, which replaces mUpdate, so hooks that
 * run after that call use the reply.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class MaintenanceTypeGuiUpdater : AbstractGuiUpdater
    {
        private WcfMaintenanceType mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.MaintenanceTypeGuiUpdaterBase;

        public MaintenanceTypeGuiUpdater(WcfMaintenanceType update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new MaintenanceTypeUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The id is taken from mUpdate as it stands when the event fires.
            eventAggregator.GetEvent<MaintenanceTypeUpdateEvent>().Publish(mUpdate.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.MaintenanceTypeUpdate(mUpdate);
        }
    }
}
