using System.Collections.Generic;

using Common.EventAggregator;

using Database;
using Database.UpdateManagers;

using GuiShared;
using GuiShared.GuiUpdaters;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// A class to manage the remote tool change updates.
    /// </summary>
    public class ToolChangeRemoteUpdater : AbstractGuiUpdater
    {
        private List<WcfToolChangeUpdate> mUpdate;
        private int mDeviceLocationId;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="update">The update.</param>
        /// <param name="deviceLocationId">The device location id.</param>
        public ToolChangeRemoteUpdater(List<WcfToolChangeUpdate> update, int deviceLocationId)
        {
            // The list is kept by reference until the service call replaces it.
            mUpdate = update;
            mDeviceLocationId = deviceLocationId;
        }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.ToolChangeRemoteUpdater;

        /// <summary>
        /// Method to get the updater.
        /// </summary>
        /// <returns>Returns the updater.</returns>
        protected override IDbUpdateManager GetUpdater()
        {
            // No database update manager is returned because this updater only talks to the remote
            // service.
            return null;
        }

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <param name="logInfo">The log information.</param>
        /// <returns>Returns the validation errors.</returns>
        public override List<ValidationError> Validate(Database.ChangeLogging.LogInfo logInfo)
        {
            // Always an empty list, so validation never blocks this update; the service call is
            // the only check.
            return new List<ValidationError>(0);
        }

        /// <summary>
        /// Do nothing, we do not want to throw any events for this class
        /// </summary>
        /// <param name="eventAggregator"></param>
        protected override void FireEvents(IEventAggregator eventAggregator) { }

        /// <summary>
        /// A method to handle the external updater.
        /// </summary>
        /// <param name="info"></param>
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // The service returns the list it accepted, so the field is replaced with the reply
            // and later reads see the service's version rather than what was sent.
            mUpdate = info.ServiceInterface.ToolChangeUpdate(mUpdate, mDeviceLocationId);
        }

        /// <summary>
        /// Method to manage the updates
        /// </summary>
        /// <param name="logInfo">The log information.</param>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="saveEventLogs">if set to <c>true</c> then save the event logs.</param>
        public override void ManageUpdate(Database.ChangeLogging.LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs)
        {
            //Do nothing, we go through the engine only in this instance.
        }

    }
}
