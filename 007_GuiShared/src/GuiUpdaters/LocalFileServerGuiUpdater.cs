/*
 * Saves a local file server record either locally through LocalFileServerUpdater or through the
 * service, then announces its id. The service returns the saved record, which replaces Update, so
 * FireEvents run after that call publishes the id from the reply.
 */
using Common;
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class LocalFileServerGuiUpdater : AbstractGuiUpdater
    {
        public WcfLocalFileServer Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.LocalFileServerGuiUpdaterBase;

        public LocalFileServerGuiUpdater(WcfLocalFileServer update)
        {
            Update = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new LocalFileServerUpdater(Update, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<LocalFileServerUpdatedEvent>().Publish(Update.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Update has a public getter, so callers can read the service's version after this
            // call.
            Update = info.ServiceInterface.LocalFileServerUpdate(Update);
        }
    }
}
