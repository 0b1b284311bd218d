/*
 * Applies a tool responsibility update to the local database only, building on
 * AbstractToolResponsibilityGuiUpdater with the last constructor flag set to true. Its events
 * announce the tools named in the update, any affected child tools, and a false
 * ServiceConnectionPulseEvent.
 */
using GuiShared.GuiUpdaters;
using Database.UpdateManagers;
using Common.EventAggregator;
using static GuiShared.Events;
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.GuiUpdaters
{
    public class ToolResponsibilityLocalUpdater : AbstractToolResponsibilityGuiUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolResponsibilityLocalUpdater;

        public ToolResponsibilityLocalUpdater(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache)
            : base(update, targetDeviceLocationId, udfCache, true)
        {
        }        

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            //it is local only, there is nothing to do here.
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<ToolUpdateEvent>().Publish(mUpdate.ToolIds);
            // mUpdateManager may be null, in which case no child tool event is published.
            var childTools = mUpdateManager?.GetAffectedChildToolIds();
            if (childTools?.Count > 0)
                eventAggregator.GetEvent<ToolUpdateEvent>().Publish(childTools);

            eventAggregator.GetEvent<ServiceConnectionPulseEvent>().Publish(false);
        }

        public override Database.ChangeLogging.LogInfo Execute(IDisplayManagerBase info)
        {
            ValidateUpdate(info);
            // Reads the current employee's Id directly, so a logged-in employee is required here.
            var logInfo = new Database.ChangeLogging.LogInfo(info.DbConnectionString, info.CurrentEmployee.Id, DateTime.UtcNow);
            // Whether the update is releasing is passed as the third argument of ManageUpdate.
            ManageUpdate(logInfo, info.EventManager, mUpdate.IsReleasing);
            return logInfo;
        }
    }
}
