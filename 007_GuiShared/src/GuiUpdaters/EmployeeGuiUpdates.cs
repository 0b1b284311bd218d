/*
 * Sends a batch of employee changes to the service and keeps the returned list in Updates. Execute
 * is overridden to do only that and return null, so no local updater is built and no event is
 * fired. GetUpdater and FireEvents throw NotSupportedException if reached.
 */
using Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class EmployeeGuiUpdates : AbstractGuiUpdater
    {
        public List<WcfEmployeeUpdate> Updates { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EmployeeGuiUpdates;

        public EmployeeGuiUpdates(List<WcfEmployeeUpdate> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new System.NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new System.NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The whole list goes in one call, and Updates is replaced by whatever list the
            // service returns.
            Updates = info.ServiceInterface.EmployeeUpdates(Updates);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            SendUpdateToService(info);
            return null;
        }
    }
}
