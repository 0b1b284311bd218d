/*
 * Sends a batch of default-tool changes either to the local database through a DefaultToolUpdater
 * or to the service, then announces the ids in the batch. All three hooks share the list field.
 * The service call replaces that list with the service's reply, so any hook that runs after it
 * works on the returned items.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class DefaultToolGuiUpdater : AbstractGuiUpdater
    {
        private List<WcfDefaultTool> mUpdateList;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.DefaultToolGuiUpdaterBase;

        public DefaultToolGuiUpdater(List<WcfDefaultTool> updateList)
        {
            mUpdateList = updateList;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new DefaultToolUpdater(mUpdateList, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // One event carries every id in the current list; an empty list publishes an empty id
            // list.
            eventAggregator.GetEvent<DefaultToolUpdateEvent>().Publish(mUpdateList.Select(u => u.Id).ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            mUpdateList = info.ServiceInterface.DefaultToolsUpdate(mUpdateList);
        }
    }
}
