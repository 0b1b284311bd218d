/*
 * Maps one IssuedTools row to a WcfIssuedTool, keyed by ToolID. Other getters join it in with an
 * inherited alias and a join condition. A null ToolID gives null, which is how a left join with no
 * issued row shows up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfIssuedToolGetter : AbstractGetter<WcfIssuedTool>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ToolID",
            "LoggingToolID",
            "EmployeeID",
            "LocationID",
            "GenericID",
            "WorkOrder",
            "IssuedTime",
            "InTransit",
            "Quantity",
            "IssueBehavior",
        };

        public WcfIssuedToolGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        public override string Table => "IssuedTools";
        protected override string LocalAlias => "it";

        /// <summary>
        /// The key is the result column name with the alias prefix, not the table column.
        /// </summary>
        internal override string PrimaryKey => $@"{Alias}_ToolID";
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>>
            {
                new Tuple<string, DbParameter>($@"{Alias}.ToolID = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key)),
            };
        }

        public override int GetMaxId() { return GetMaxId("ToolID"); }
        /// <summary>
        /// Issued-tool ids are tool ids, so no new local id is generated here.
        /// </summary>
        public override int GetNextAvailableLocalId() { throw new System.NotSupportedException(); }

        /// <summary>
        /// Only LocationID and GenericID are read as nullable. Every other column is read as
        /// non-null once ToolID is present. IssueBehavior is stored as an int and cast to the enum.
        /// </summary>
        public override WcfIssuedTool ExtractFromDataReader(DbDataReader dr)
        {
            var toolId = ReadNullableInt(dr, "ToolID");
            if (toolId == null) return null;
            return new WcfIssuedTool
            {
                ToolId = toolId.Value,
                LoggingToolId = ReadInt(dr, "LoggingToolID"),
                EmployeeId = ReadInt(dr, "EmployeeID"),
                LocationId = ReadNullableInt(dr, "LocationID"),
                GenericId = ReadNullableInt(dr, "GenericID"),
                WorkOrder = ReadString(dr, "WorkOrder"),
                IssuedTime = ReadDateTime(dr, "IssuedTime"),
                InTransit = ReadBoolean(dr, "InTransit"),
                Quantity = ReadDecimal(dr, "Quantity"),
                IssueBehavior = (ToolControlSystem.Enums.IssueBehavior)ReadInt(dr, "IssueBehavior"),
            };
        }
    }
}
