/*
 * Reads ToolStatus rows, keyed by the pair of tool id and status id, into WcfToolStatus objects.
 * Each filter method builds a parameterized WHERE clause and hands it with its parameters to the
 * base Get. Some filters also add a join through another getter, created on the same connection
 * under this getter's Alias. ExtractFromDataReader maps each returned row back to an object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static Database.DalFactory;

namespace Database.Getters
{
    public class WcfToolStatusGetter : AbstractGetter<WcfToolStatus, (int toolId, int statusId)>
    {
        /// <summary>
        /// Columns this getter selects; ExtractFromDataReader reads the same names.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ToolID",
            "StatusID",
            "Info",
            "EmployeeID",
            "DateApplied",
            "DataSerialized"
        };

        public WcfToolStatusGetter(DbConnection dbConnection,
                                   string inheritedAlias = null,
                                   string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {}

        public override string Table { get; } = "ToolStatus";
        protected override string LocalAlias { get; } = "ts";

        /// <summary>
        /// Composite key, written in the Alias_Column form used for the selected columns.
        /// </summary>
        internal override string PrimaryKey => Alias + "_ToolID, " + Alias + "_StatusID";

        /// <summary>
        /// One equality filter per key part, so a lookup matches only the row with both this tool
        /// and this status.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int toolId, int statusId) key)
        {
            var parameters = new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>(Alias + ".ToolID = @toolId",
                                               GetDbParameter("@toolId", SqlDbType.Int, key.toolId)),
                new Tuple<string, DbParameter>(Alias + ".StatusID = @statusId",
                                               GetDbParameter("@statusId", SqlDbType.Int, key.statusId))
            };

            return parameters;
        }

        public WcfToolStatus GetByToolIdAndStatusId(int toolId, int statusId)
        {
            return GetByPrimaryKey((toolId, statusId));
        }

        public List<WcfToolStatus> FilterByToolId(int toolId)
        {
            var whereClause = Alias + ".ToolID = @toolId";
            var parameters = new List<DbParameter>
            {
                GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };

            return Get(GetDbQuery(whereClause), parameters);
        }

        public List<WcfToolStatus> FilterByStatusType(ToolStatuses statusType)
        {
            var whereClause = Alias + ".StatusID = @statusId";
            var parameters = new List<DbParameter>
            {
                GetDbParameter("@statusId", SqlDbType.Int, (int)statusType)
            };

            return Get(GetDbQuery(whereClause), parameters);
        }

        /// <summary>
        /// The inner join to StatusTypes drops every status whose type lacks GenerateAlert = 1, so
        /// only the tool's alerting statuses come back.
        /// </summary>
        public List<WcfToolStatus> FilterByAlertedStatusAndToolId(int toolId)
        {
            var whereClause = Alias + ".ToolID = @toolId";
            var joinClause = $@"
                INNER JOIN StatusTypes AS {Alias}_st
                    ON {Alias}_st.GenerateAlert = 1 AND {Alias}_st.ID = {Alias}.StatusID
                ";

            var parameters = new List<DbParameter>
            {
                GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };

            return Get(GetDbQuery(whereClause, joinClause), parameters);
        }

        public List<WcfToolStatus> FilterByToolIdOrIssuedToolLoggingId(int toolId)
        {
            // Nested under this getter's Alias so that its join alias does not clash with
            // ToolStatus.
            var issuedToolGetter = new WcfIssuedToolGetter(mDbConnection, Alias, null);

            string whereClause = $"({Alias}.ToolID = @toolId OR {issuedToolGetter.Alias}.LoggingToolID = @toolId)";
            // Issued-tool rows are linked by ToolID to the status's tool, which lets the
            // LoggingToolID test reach them.
            string joinClause = $"{issuedToolGetter.LeftJoin}.ToolID = {Alias}.ToolId";

            var parameters = new List<DbParameter>
            {
                GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };

            return Get(GetDbQuery(whereClause, joinClause), parameters);
        }

        /// <summary>
        /// Joins Tools on ToolID and keeps statuses of tools at the given device location.
        /// </summary>
        public List<WcfToolStatus> FilterByToolDeviceLocationId(int deviceLocationId)
        {
            var toolGetter = new WcfToolGetter(mDbConnection, Alias, null);

            string whereClause = toolGetter.Alias + ".DeviceLocationId = @deviceLocationId";
            string joinClause = toolGetter.LeftJoin + ".ID = " + Alias + ".ToolID";

            var parameters = new List<DbParameter>
            {
                GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId)
            };

            return Get(GetDbQuery(whereClause, joinClause), parameters);
        }

        /// <summary>
        /// Only statuses that carry serialized data.
        /// </summary>
        public List<WcfToolStatus> FilterByDataExists()
        {
            var whereClause = Alias + ".DataSerialized IS NOT NULL";

            return Get(GetDbQuery(whereClause));
        }

        public override WcfToolStatus ExtractFromDataReader(DbDataReader dr)
        {
            // A null ToolID yields null, so callers get null rather than an object with no key.
            int? toolId = ReadNullableInt(dr, "ToolID");
            if (!toolId.HasValue)
                return null;

            int realToolId = toolId.Value;
            int statusId = ReadInt(dr, "StatusID");
            // Info and EmployeeID may be null; StatusID and DateApplied are read as required
            // values.
            int? info = ReadNullableInt(dr, "Info");
            int? employeeId = ReadNullableInt(dr, "EmployeeID");

            return new WcfToolStatus(realToolId,
                                     statusId,
                                     ReadDateTime(dr, "DateApplied"),
                                     info,
                                     employeeId,
                                     ReadString(dr, "DataSerialized"));
        }
    }
}
