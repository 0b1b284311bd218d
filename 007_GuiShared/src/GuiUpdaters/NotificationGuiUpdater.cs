/*
 * Saves a notification update locally through NotificationUpdater or through the service, then
 * announces it. The whole update object is published, not an id. The service's reply replaces
 * mUpdate, so hooks that run after that call use the returned version.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class NotificationGuiUpdater : AbstractGuiUpdater
    {
        private WcfNotificationUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.NotificationGuiUpdaterBase;

        public NotificationGuiUpdater(WcfNotificationUpdate update)
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Subscribers receive the update object itself rather than an id.
            eventAggregator.GetEvent<NotificationUpdateEvent>().Publish(mUpdate);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new NotificationUpdater(mUpdate, false);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdate = info.ServiceInterface.NotificationUpdate(mUpdate);
        }
    }
}
