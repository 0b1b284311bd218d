/*
 * Applies a batch of tool change updates to the local database only, then tells listeners which
 * tools, master tools, maintenance records and compartments changed. GetUpdater builds and keeps
 * the ToolChangeUpdater, and FireEvents later reads its ResultingPendingUpdates, so the updater
 * must be built before events fire. Nothing is sent to the service. The Execute overloads run the
 * update from a connection string or from an existing LogInfo, and FireEventsPostScope publishes
 * the events as a separate step.
 */
using GuiShared.GuiUpdaters;
using Database.ChangeLogging;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ToolChangeLocalUpdater : AbstractGuiUpdater
    {
        private readonly List<WcfToolChangeUpdate> mUpdates;
        private readonly EventLogInfo mEventLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        /// <summary>
        /// Only GetUpdater sets this field, and FireEvents dereferences it.
        /// </summary>
        private ToolChangeUpdater mUpdater;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolChangeUpdaters;

        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            mUpdates = updates;
            mEventLogInfo = eventLogInfo;
            mUdfCache = udfCache;
        }

        /// <summary>
        /// Builds an EventLogInfo that carries only the device location id.
        /// </summary>
        public ToolChangeLocalUpdater(List<WcfToolChangeUpdate> updates, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : this(updates, new EventLogInfo() { DeviceLocationId = deviceLocationId }, udfCache)
        { }

        protected override IDbUpdateManager GetUpdater()
        {
            mUpdater = new ToolChangeUpdater(mUpdates, mEventLogInfo, mUdfCache);
            return mUpdater;
        }
        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Tool ids come from the updates themselves plus the tool ids of the pending updates
            // the updater produced. Ids of zero or less are dropped and duplicates removed; for
            // example, update ids 5 and 7 with pending tool ids 7 and 0 publish [5, 7].
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdates.Select(u => u.Id).Concat(mUpdater.ResultingPendingUpdates.Select(pu => pu.ToolId)).Where(id => id > 0).Distinct().ToList());

            var masterToolIds = mUpdates.Where(u => u.ToolChange != null).Select(u => u.ToolChange.MasterToolID).Distinct().ToList();
            if (masterToolIds.Count > 0)
                eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish((masterToolIds, null));

            // Publishes one maintenance event per update that has maintenance changes or forces
            // the event; a null ToolMaintenanceChanges makes the length check false.
            mUpdates.Where(u => u.ToolMaintenanceChanges?.Length > 0 || u.ForceMaintenanceUpdateEvent).Select(u => u.Id).ToList().ForEach(id => eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(id));

            var compartmentIds = mUpdates.Where(u => u.CompartmentNumberUpdate != null).Select(u => u.CompartmentNumberUpdate.Value).ToList();
            if (compartmentIds.Count > 0)
                eventAggregator.GetEvent<CompartmentUpdateEvent>().Publish(compartmentIds);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
        }

        /// <summary>
        /// Validates against the connection string, stamps a new LogInfo with the employee and the
        /// current UTC time, runs the update and returns that log info to the caller.
        /// </summary>
        public LogInfo Execute(int currentEmployeeId, IEventAggregator eventManager, System.Data.Common.DbConnectionStringBuilder dbConnectionString, bool saveEventLogs = true)
        {
            ValidateUpdate(dbConnectionString);
            var logInfo = new LogInfo(dbConnectionString, currentEmployeeId, DateTime.UtcNow);
            ManageUpdate(logInfo, eventManager, saveEventLogs);
            return logInfo;
        }

        public void Execute(LogInfo logInfo)
        {
            ManageUpdate(logInfo, true);
        }

        public void FireEventsPostScope(IEventAggregator eventManager)
        {
            FireEvents(eventManager);
        }
    }
}
