/*
 * Moves one tool instance to a new master tool in the local database, then announces the tool and
 * its maintenance. It overrides Execute to validate, build a LogInfo and run the update directly.
 * InternalUpdateToService throws, so the service path is not supported.
 */
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace GuiShared.GuiUpdaters
{
    public class ToolInstanceMasterToolGuiUpdater : AbstractGuiUpdater
    {
        private readonly int mNewMasterToolId;
        private readonly int mToolId;
        private readonly EventLogInfo mLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolInstanceMasterToolGuiUpdater;

        public ToolInstanceMasterToolGuiUpdater(int toolId, int newMasterToolId, EventLogInfo logInfo, IUserDefinedFieldCacheProvider udfCache)
        {
            mToolId = toolId;
            mNewMasterToolId = newMasterToolId;
            mLogInfo = logInfo;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            // The device location and parent location come from the EventLogInfo given at
            // construction.
            return new ToolInstanceMasterToolUpdater(mToolId, mNewMasterToolId, mLogInfo.DeviceLocationId, mLogInfo.DeviceParentLocationId, mUdfCache);
        }

        public override LogInfo Execute(IDisplayManagerBase info)
        {
            ValidateUpdate(info);
            // When no employee is logged in, the log info records -1 as the employee id; the
            // timestamp is UTC.
            var logInfo = new LogInfo(info.DbConnectionString, info.CurrentEmployee?.Id ?? -1, DateTime.UtcNow);
            ManageUpdate(logInfo, info.EventManager, true);
            return logInfo;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // Both events use only the single tool id, and no master tool event is published.
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(new List<int>() { mToolId });
            eventAggregator.GetEvent<ToolMaintenanceUpdateEvent>().Publish(mToolId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            throw new NotSupportedException();
        }
    }
}
