/*
 * Sends a change of a tool instance's master tool to the service, for use when the device location
 * is not the local one. Only InternalUpdateToService does work: it passes the instance id, the new
 * master tool id and the device location id to the service interface. There is no database
 * updater, validation returns an empty list, and firing events and managing the update do nothing
 * here.
 */
using System.Collections.Generic;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    class ToolInstanceChangeMasterToolRemoteUpdater : AbstractGuiUpdater
    {
        private readonly int mToolInstanceId;
        private readonly int mNewMasterToolId;
        private readonly int mDeviceLocationId;
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolInstanceChangeMasterToolUpdaterFactory;

        public ToolInstanceChangeMasterToolRemoteUpdater(int toolInstanceId, int newMasterToolId, int deviceLocationId)
        {
            mToolInstanceId = toolInstanceId;
            mNewMasterToolId = newMasterToolId;
            mDeviceLocationId = deviceLocationId;
        }
        protected override IDbUpdateManager GetUpdater() => null;
        public override List<ValidationError> Validate(LogInfo logInfo) => new List<ValidationError>(0);
        protected override void FireEvents(IEventAggregator eventAggregator) { }
        protected override void InternalUpdateToService(IDisplayManagerBase info) => info.ServiceInterface.ToolInstanceChangeMasterToolUpdate(mToolInstanceId, mNewMasterToolId, mDeviceLocationId);
        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs) { }
    }
}
