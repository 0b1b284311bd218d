using Common;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using System.Collections.Generic;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    /// <summary>
    /// Writes event log entries to the local database without contacting the service.
    /// </summary>
    public class EventLogGuiUpdater : AbstractGuiUpdater
    {
        List<WcfEventLog> mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.EventLogGuiUpdater;

        public EventLogGuiUpdater(List<WcfEventLog> update)
        {
            mUpdate = update;
        }
        protected override IDbUpdateManager GetUpdater()
        {
            return new EventLogUpdater(mUpdate);
        }

        /// <summary>
        /// No event is published on purpose, per the note below.
        /// </summary>
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            /*  Task list forms do not need to update from this event.  
             *  If it incorrectly fires multiple times, the task list forms could be slow to respond.   */
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Calling the service path on this updater always throws.
            throw new System.NotSupportedException();
        }
    }
}
