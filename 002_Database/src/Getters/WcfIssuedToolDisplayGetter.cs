/*
 * Builds display records for issued tools: the IssuedTools row plus the employee, location and
 * sub-location it points to, all read from one joined row. The table, key, key filters and id
 * methods all forward to the inner issued-tool getter. The class also provides query parts for
 * tool searches: a LEFT JOIN from a tool query to IssuedTools, an issued/not-issued filter, and
 * handlers for extra filter parameters. GetJoinedGetters creates the inner getters, so it must run
 * before any member that uses them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfIssuedToolDisplayGetter : AbstractGetter<WcfIssuedToolDisplay>
    {
        protected override List<string> ColumnNames { get; } = new List<string>();
        /// <summary>
        /// Public so callers can reach its alias and table; it is null until GetJoinedGetters runs.
        /// </summary>
        public WcfIssuedToolGetter WcfIssuedToolGetter;
        private WcfEmployeeGetter mWcfEmployeeGetter;
        private WcfLocationGetter mWcfLocationGetter;
        private WcfLocationGenericGetter mWcfLocationGenericGetter;

        public WcfIssuedToolDisplayGetter(DbConnection dbConnection, string inheritedAlias, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }
        public override string Table => WcfIssuedToolGetter.Table;
        protected override string LocalAlias => "itd";
        /// <summary>
        /// Uses the issued-tool getter's alias, so its column references resolve against this FROM
        /// clause.
        /// </summary>
        protected override string TableWithAlias => $@"{Table} AS {WcfIssuedToolGetter.Alias}";

        public override string LeftJoin => WcfIssuedToolGetter.LeftJoin;

        internal override string PrimaryKey => WcfIssuedToolGetter.PrimaryKey;

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return WcfIssuedToolGetter.GetPrimaryKeyFilters(key);
        }

        public override int GetMaxId() { return WcfIssuedToolGetter.GetMaxId(); }
        public override int GetNextAvailableLocalId() { return WcfIssuedToolGetter.GetNextAvailableLocalId(); }

        /// <summary>
        /// Each joined getter gets this getter's Alias as its inherited alias and a join condition
        /// on a column of the issued-tool row. The sub-location comes from GenericID, and the
        /// location from LocationID.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            WcfIssuedToolGetter = new WcfIssuedToolGetter(mDbConnection, Alias);
            mWcfEmployeeGetter = new WcfEmployeeGetter(mDbConnection, Alias, $"ID = {WcfIssuedToolGetter.Alias}.EmployeeID");
            mWcfLocationGetter = new WcfLocationGetter(mDbConnection, Alias, $"Id = {WcfIssuedToolGetter.Alias}.LocationID");
            mWcfLocationGenericGetter = new WcfLocationGenericGetter(mDbConnection, Alias, $"ID = {WcfIssuedToolGetter.Alias}.GenericID");
            return new List<IQueryBuilder> { WcfIssuedToolGetter, mWcfEmployeeGetter, mWcfLocationGetter, mWcfLocationGenericGetter };
        }

        /// <summary>
        /// Joins IssuedTools onto a tool query by ToolID. Because it is a LEFT JOIN, tools that are
        /// not issued stay in the result with null issued-tool columns, which is what
        /// GetIsIssuedFilterString tests.
        /// </summary>
        public BasicQueryBuilder GetIssuedToolQueryBuilderForFiltering(WcfToolGetter toolGetter)
        {
            return new BasicQueryBuilder($@"LEFT JOIN {WcfIssuedToolGetter.Table} AS {WcfIssuedToolGetter.Alias} ON {toolGetter.Alias}.ID = {WcfIssuedToolGetter.Alias}.ToolID");
        }

        /// <summary>
        /// Returns a deferred Action that adds a filter and its parameter, or null when the
        /// parameter is not handled here. Nothing is added to the lists until the caller invokes
        /// the Action. The path employee/id and the root employeeid produce the same EmployeeID
        /// filter. Parameter names carry the alias prefix, so they do not collide with other
        /// getters' parameters.
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath, string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins, List<Action> cleanupTasks)
        {
            switch (parameterRoot)
            {
                case "employee":
                    if (parameterResidualPath.Count == 1 && parameterResidualPath[0] == "id")
                        return () =>
                        {
                            filters.Add($@"{WcfIssuedToolGetter.Alias}.EmployeeID = @{WcfIssuedToolGetter.Alias}_employeeId");
                            parameters.Add(DalFactory.GetDbParameter($@"@{WcfIssuedToolGetter.Alias}_employeeId", SqlDbType.Int, filterValue));
                        };
                    return null;
            }

            // Apart from the employee case above, only roots with no further path are handled.
            if (parameterResidualPath.Count > 0) { return null; }

            switch (parameterRoot)
            {
                case "employeeid":
                    return () =>
                    {
                        filters.Add($@"{WcfIssuedToolGetter.Alias}.EmployeeID = @{WcfIssuedToolGetter.Alias}_employeeId");
                        parameters.Add(DalFactory.GetDbParameter($@"@{WcfIssuedToolGetter.Alias}_employeeId", SqlDbType.Int, filterValue));
                    };
                case "workorder_search":
                    return () =>
                    {
                        // filterValue is passed to LIKE unchanged, so any wildcards must already
                        // be in it.
                        filters.Add($@"{WcfIssuedToolGetter.Alias}.WorkOrder LIKE @{WcfIssuedToolGetter.Alias}_workorder_search");
                        parameters.Add(DalFactory.GetDbParameter($@"@{WcfIssuedToolGetter.Alias}_workorder_search", SqlDbType.NVarChar, filterValue));
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// For example, true gives "{alias}.ToolID IS NOT NULL" and false gives "{alias}.ToolID IS
        /// NULL". The filter only makes sense together with the LEFT JOIN from
        /// GetIssuedToolQueryBuilderForFiltering.
        /// </summary>
        public string GetIsIssuedFilterString(bool isIssued)
        {
            var isNullClause = isIssued ? "IS NOT NULL" : "IS NULL";
            return $@"{WcfIssuedToolGetter.Alias}.ToolID {isNullClause}";
        }

        /// <summary>
        /// Returns null when the row has no issued tool. Otherwise each joined part is read on its
        /// own and may be null if its getter finds no row.
        /// </summary>
        public override WcfIssuedToolDisplay ExtractFromDataReader(DbDataReader dr)
        {
            var wcfIssuedTool = WcfIssuedToolGetter.ExtractFromDataReader(dr);
            if (wcfIssuedTool == null) return null;
            return new WcfIssuedToolDisplay
            {
                IssuedTool = wcfIssuedTool,
                Employee = mWcfEmployeeGetter.ExtractFromDataReader(dr),
                Location = mWcfLocationGetter.ExtractFromDataReader(dr),
                SubLocation = mWcfLocationGenericGetter.ExtractFromDataReader(dr),
            };
        }
    }
}
