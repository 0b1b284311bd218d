/*
 * Sends a batch of user-defined field changes to the service and replaces Updates with the list
 * the service returns. Local database updating and event firing throw NotSupportedException.
 */
using GuiShared;
using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using Common.EventAggregator;
using Database.UpdateManagers;
using ToolControlSystem.Enums;
using Database.ChangeLogging;

namespace ToolControlGUI.UserDefinedFields
{
    public class UserDefinedFieldGuiUpdates : AbstractGuiUpdater
    {
        public List<WcfUserDefinedField> Updates { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.GUI__UDF__MAIN_EDITOR;

        public UserDefinedFieldGuiUpdates(List<WcfUserDefinedField> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater() => throw new System.NotSupportedException();
        protected override void FireEvents(IEventAggregator eventAggregator) => throw new System.NotSupportedException();
        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            Updates = info.ServiceInterface.UserDefinedFieldUpdates(Updates);
        }

        /// <summary>
        /// Execute is overridden so it only sends the changes to the service; it returns null
        /// instead of a LogInfo, so callers read the result from Updates.
        /// </summary>
        public override LogInfo Execute(IDisplayManagerBase info)
        {
            base.SendUpdateToService(info);
            return null;
        }
    }
}
