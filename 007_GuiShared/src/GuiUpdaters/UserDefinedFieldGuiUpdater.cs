/*
 * Carries one user-defined field through the shared GUI updater steps. UserDefinedFieldUpdater
 * writes it locally, the service receives it, and UserDefinedFieldUpdateEvent publishes its ID.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class UserDefinedFieldGuiUpdater : AbstractGuiUpdater
    {
        private WcfUserDefinedField mUpdate;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.UserDefinedFieldGuiUpdater;

        public UserDefinedFieldGuiUpdater(WcfUserDefinedField update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new UserDefinedFieldUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<UserDefinedFieldUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service call takes a list, so the field is sent as its only element, and the
            // first returned item replaces the held copy.
            mUpdate = info.ServiceInterface.UserDefinedFieldUpdates(new List<WcfUserDefinedField>() { mUpdate }).FirstOrDefault();
        }
    }
}
