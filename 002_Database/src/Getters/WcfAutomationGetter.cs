/*
 * Reads automation rules: a name, the log action that triggers the rule, and serialized condition
 * and action text. Two extraction entry points exist. One reads the ID from the row and returns
 * null when it is absent. The other takes an ID the caller already holds and only reads the
 * remaining columns.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfAutomationGetter : AbstractGetter<WcfAutomation>
    {
        public override string Table { get; } = "Automations";

        protected override string LocalAlias { get; } = "auto";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "Id",
            "Name",
            "TriggerAction",
            "ConditionalSerialized",
            "ActionSerialized",
        };

        public WcfAutomationGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        /// <summary>
        /// Does no null check and trusts the given ID, so use it only when the row is known to hold
        /// an automation.
        /// </summary>
        public WcfAutomation ExtractFromDataReader(DbDataReader dr, int id)
        {
            return new WcfAutomation(
                id: id,
                name: ReadString(dr, "Name"),
                triggerAction: (ToolControlSystem.Enums.LogActions)ReadInt(dr, "TriggerAction"),
                conditionalSerialized: ReadString(dr, "ConditionalSerialized"),
                actionSerialized: ReadString(dr, "ActionSerialized"));
        }

        public override WcfAutomation ExtractFromDataReader(DbDataReader dr)
        {
            var id = ExtractIdFromDataReader(dr);
            if (id == null)
                return null;
            return ExtractFromDataReader(dr, (int)id);
        }

    }
}
