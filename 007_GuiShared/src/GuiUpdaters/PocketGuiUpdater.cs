/*
 * Applies a pocket update locally through PocketUpdater, using a LogInfo built by the caller, and
 * announces the pocket id. A static helper publishes the same event for a list of ids without any
 * database write. Sending to the service is not supported and throws.
 */
using System.Data.Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class PocketGuiUpdater : AbstractGuiUpdater
    {
        public WcfPocket Update { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketGuiUpdater;

        public PocketGuiUpdater(WcfPocket update)
        {
            Update = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new PocketUpdater(Update, false, false);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<PocketUpdateEvent>().Publish(Update.ID);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new System.NotSupportedException();
        }

        public void Execute(LogInfo logInfo)
        {
            // Calls the base ManageUpdate overload that takes a LogInfo and a flag, passing true.
            ManageUpdate(logInfo, true);
        }

        public static void FireEventsIndependent(IEventAggregator eventAggregator, List<int> pocketIds)
        {
            // Publishes one event per id, in list order; an empty list publishes nothing.
            pocketIds.ForEach(p => eventAggregator.GetEvent<PocketUpdateEvent>().Publish(p));
        }
    }
}
