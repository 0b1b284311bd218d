/*
 * Saves one group change locally through GroupUpdater or sends it to the service, then announces
 * the group id. The service takes lists, so the single update is wrapped in a one-item list and
 * the first returned item replaces mUpdate.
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
    public class GroupGuiUpdater : AbstractGuiUpdater
    {
        private WcfGroupUpdate mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GroupGuiUpdater;

        public GroupGuiUpdater(WcfGroupUpdate update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new GroupUpdater(mUpdate, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<GroupUpdateEvent>().Publish(mUpdate.Group.Id);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // First() throws InvalidOperationException if the service returns an empty list.
            mUpdate = info.ServiceInterface.GroupUpdates(new List<WcfGroupUpdate>() { mUpdate }).First();
        }
    }
}
