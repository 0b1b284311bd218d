/*
 * Reads new-tool master info by reusing the default-tool getter as its base table and adding one
 * left-joined column, the issue unit of the tool's default master tool. The class has no columns
 * of its own. Table, TableWithAlias, PrimaryKey and the key filters all forward to
 * mWcfDefaultToolGetter, which is only created inside GetJoinedGetters, so that method must run
 * before any of them is used. Each row is read by first extracting the default tool and then
 * adding IssueUnit.
 */
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Database.Getters
{
    public class WcfNewToolMasterInfoGetter : AbstractGetter<ToolControlSystem.Wcf.WcfNewToolMasterInfo>
    {
        public override string Table => mWcfDefaultToolGetter.Table;

        protected override string LocalAlias => "ntmt";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
            };

        /// <summary>
        /// The table is aliased with the inner getter's alias, so that getter's column selects and
        /// predicates refer to it directly.
        /// </summary>
        protected override string TableWithAlias => $"{Table} AS {mWcfDefaultToolGetter.Alias}";

        internal override string PrimaryKey => mWcfDefaultToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key) => mWcfDefaultToolGetter.GetPrimaryKeyFilters(key);

        private WcfDefaultToolGetter mWcfDefaultToolGetter;

        public WcfNewToolMasterInfoGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            // The inner getter inherits this getter's Alias and has no parent join, so it acts as
            // the FROM table rather than as a join.
            mWcfDefaultToolGetter = new WcfDefaultToolGetter(mDbConnection, Alias, leftJoinToParent: null);

            IQueryBuilder getIssueUnitJoinedGetter()
            {
                string mtAlias = Alias + "_mt";
                // Left join as in some cases we won't need the MasterTool
                return new BasicQueryBuilder(joinToParent: $"LEFT JOIN MasterTools as {mtAlias} ON {mtAlias}.ID = {mWcfDefaultToolGetter.Alias}.MasterIdDefault",
                                                     selects: $"{mtAlias}.IssueUnit AS {Alias}_IssueUnit");
            }

            return new List<IQueryBuilder>
            {
                mWcfDefaultToolGetter,
                getIssueUnitJoinedGetter()
            };
        }

        /// <summary>
        /// Keeps tools whose own ID and MasterIdDefault both fall below
        /// TableCreation.LOCAL_RESERVED_ID_LIMIT. The limit is written into the SQL text, so no
        /// parameters are passed.
        /// </summary>
        public List<ToolControlSystem.Wcf.WcfNewToolMasterInfo> FilterByLocalIdAndLocalMasterIdDefault()
        {
            List<string> predicate = new List<string>
                {
                    $"{mWcfDefaultToolGetter.Alias}.ID < {TableCreation.LOCAL_RESERVED_ID_LIMIT}",
                    $"{mWcfDefaultToolGetter.Alias}.MasterIdDefault < {TableCreation.LOCAL_RESERVED_ID_LIMIT}"
                };

            var dbQuery = GetDbQuery(predicate, additionalJoins: null);
            return Get(dbQuery);
        }

        public override ToolControlSystem.Wcf.WcfNewToolMasterInfo ExtractFromDataReader(DbDataReader dr)
        {
            var toolDefault = mWcfDefaultToolGetter.ExtractFromDataReader(dr);
            if (toolDefault is null)
            {
                return null;
            }

            // IssueUnit may be null because MasterTools is left joined and finds no row when
            // MasterIdDefault matches none.
            var issueUnit = ReadNullableInt(dr, "IssueUnit");
            return new ToolControlSystem.Wcf.WcfNewToolMasterInfo(toolDefault.Id, toolDefault.PartNumber, toolDefault.Description, toolDefault.MasterIdDefault, toolDefault.IssueBehavior, issueUnit);
        }
    }
}
