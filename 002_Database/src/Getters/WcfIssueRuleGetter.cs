/*
 * Reads issue rules from the IssueRules table into WcfIssueRule objects. CategoryId is the key for
 * lookups, key filters and the maximum id, in place of a separate ID column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;
using Tuple = System.Tuple;

namespace Database.Getters
{
    public class WcfIssueRuleGetter : AbstractGetter<WcfIssueRule>
    {
        public override string Table { get; } = "IssueRules";

        protected override string LocalAlias { get; } = "ir";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "CategoryId",
            "Name",
            "RuleSerialized",
        };

        public WcfIssueRuleGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// The key is the result column name with the alias prefix, not the table column.
        /// </summary>
        internal override string PrimaryKey => $@"{Alias}_CategoryId";

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($@"{Alias}.CategoryId = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key)),
            };
        }

        public override int GetMaxId() => GetMaxId("CategoryId");
        /// <summary>
        /// Rule ids are category ids taken from elsewhere, so this getter never hands out a new
        /// local id.
        /// </summary>
        public override int GetNextAvailableLocalId() => throw new NotSupportedException();

        public WcfIssueRule ExtractFromDataReader(DbDataReader dr, int id)
        {
            return new WcfIssueRule(id, ReadString(dr, "Name"), ReadString(dr, "RuleSerialized"));
        }

        /// <summary>
        /// A null CategoryId, as from a left join with no matching rule, gives null instead of a
        /// rule.
        /// </summary>
        public override WcfIssueRule ExtractFromDataReader(DbDataReader dr)
        {
            var itemId = ReadNullableInt(dr, "CategoryId");
            return itemId == null ? null : ExtractFromDataReader(dr, itemId.Value);
        }
    }
}
