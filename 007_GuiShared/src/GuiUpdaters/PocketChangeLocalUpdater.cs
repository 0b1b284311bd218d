/*
 * Applies a pocket change to the local database only and announces the pocket id. Its own Execute
 * builds a LogInfo from the given employee, connection and the current UTC time, then runs
 * ManageUpdate with it. InternalUpdateToService does nothing, so a service route has no effect.
 */
using Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using System.Data.Common;
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class PocketChangeLocalUpdater : AbstractGuiUpdater
    {
        private readonly WcfPocket mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketChangeLocalUpdater;

        public PocketChangeLocalUpdater(WcfPocket  update)
        {
            mUpdate = update;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(mUpdate.ID);
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The third argument is true here and false in PocketGuiUpdater; that is the only
            // difference between the two local writes.
            return new PocketUpdater(mUpdate, false, true);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
        }

        public void Execute(int currentEmployeeId, IEventAggregator eventManager, DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            // The timestamp is taken in UTC at the moment Execute is called.
            LogInfo logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
        }
    }
}
