/*
 * Holds two issue-rule updaters. The single one saves a rule locally through IssueRuleUpdater or
 * sends it to the service wrapped in a one-item list, then announces the rule's category. The
 * multi one sends a list of rules to the service and keeps the reply in Updates. Its Execute does
 * only that and returns null, and its local and event hooks throw NotSupportedException.
 */
using Common.EventAggregator;
using Database.UpdateManagers;
using static GuiShared.Events;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class IssueRuleGuiUpdater : AbstractGuiUpdater
    {
        private WcfIssueRule mUpdate;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.IssueRuleGuiUpdaterBase;

        public IssueRuleGuiUpdater(WcfIssueRule update)
        {
            mUpdate = update;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            return new IssueRuleUpdater(mUpdate);
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The event carries CategoryId, not the rule's own id, so subscribers refresh by
            // category.
            eventAggregator.GetEvent<IssueRuleUpdateEvent>().Publish(mUpdate.CategoryId);
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // First() throws InvalidOperationException if the service returns no items.
            mUpdate = info.ServiceInterface.IssueRuleUpdate(new List<WcfIssueRule>() { mUpdate }).First();
        }
    }

    public class IssueRuleGuiMultiUpdater : AbstractGuiUpdater
    {
        public List<WcfIssueRule> Updates { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.IssueRuleGuiMultiUpdater;

        public IssueRuleGuiMultiUpdater(List<WcfIssueRule> updates)
        {
            Updates = updates;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            throw new System.NotSupportedException();
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            throw new System.NotSupportedException();
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // Uses the same service call as the single updater, but keeps the whole returned list.
            Updates = info.ServiceInterface.IssueRuleUpdate(Updates);
        }

        public override Database.ChangeLogging.LogInfo Execute(IDisplayManagerBase info)
        {
            // Returns no LogInfo, since nothing is written locally on this path.
            SendUpdateToService(info);
            return null;
        }
    }
}
