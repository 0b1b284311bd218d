/*
 * A GUI updater that passes its list of ids to the service's ToolScrapAtOrgLoc call. There is no
 * database updater, validation returns an empty list, and firing events and managing the update do
 * nothing.
 */
using System.Collections.Generic;
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolScrapGuiUpdater : AbstractGuiUpdater
    {
        private List<int> mUpdate = null;
        public override ConditionLocations ConditionLocation { get; } =  ConditionLocations.ToolScrapUpdate;

        public ToolScrapGuiUpdater(List<int> update)
        {
            // The list is stored as given and is sent to the service when the update runs.
            mUpdate = update;
        }
        
        protected override IDbUpdateManager GetUpdater() => null;
        public override List<ValidationError> Validate(LogInfo logInfo) => new List<ValidationError>(0);
        protected override void FireEvents(IEventAggregator eventAggregator) { }
        protected override void InternalUpdateToService(IDisplayManagerBase info) => info.ServiceInterface.ToolScrapAtOrgLoc(mUpdate);
        public override void ManageUpdate(LogInfo logInfo, IEventAggregator eventAggregator, bool saveEventLogs) { }
    }
}
