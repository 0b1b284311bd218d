/*
 * Reads the AssignedTools table, which pairs a tool with an employee, into WcfIdRelation objects
 * where Id1 is the tool id and Id2 the employee id. That pair is the composite key. The filter
 * methods select rows by employee, by tool, or by the device location of the tool.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class AssignedToolsGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
    {
        public override string Table { get; } = "AssignedTools";
        protected override string LocalAlias { get; } = "ate";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ToolId",
            "EmployeeId"
        };

        public AssignedToolsGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                    : base(dbConnection, inheritedAlias, leftJoinToParent)
        {

        }

        internal override string PrimaryKey { get { return Alias + "_ToolId, " + Alias + "_EmployeeId"; } }

        /// <summary>
        /// A null key becomes zero for both parameters instead of failing.
        /// </summary>
        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key)
        {
            return new List<System.Tuple<string, DbParameter>>()
                {
                    new System.Tuple<string, DbParameter>(Alias + ".ToolId = @toolId", DalFactory.GetDbParameter("@toolId", SqlDbType.Int, key?.Id1 ?? 0)),
                    new System.Tuple<string, DbParameter>(Alias + ".EmployeeId = @employeeId", DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, key?.Id2 ?? 0))
                };
        }

        public List<WcfIdRelation> FilterByEmployeeId(int includedEmployeeId)
        {
            List<string> filters = new List<string>() { Alias + ".EmployeeId = @employeeId" };
            // The parameter name must match the @employeeId placeholder in the filter text above.
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, includedEmployeeId)
            };

            return Get(GetDbQuery(filters), parameters, null);
        }

        public List<WcfIdRelation> FilterByToolId(int includedToolId)
        {
            List<string> filters = new List<string>() { Alias + ".ToolId = @toolId" };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, includedToolId)
            };
            
            return Get(GetDbQuery(filters), parameters, null);
        }

        public List<WcfIdRelation> FilterByToolDeviceLocationId(int toolDeviceLocationId) {
            // Joins Tools under the fixed alias t to reach its DeviceLocationID; no other join in
            // the same query may use t.
            string additionalJoins = "INNER JOIN Tools t ON t.ID = " + Alias + ".ToolId";
            string filter = "t.DeviceLocationID = @toolDeviceLocationId";
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@toolDeviceLocationId", SqlDbType.Int, toolDeviceLocationId)
            };
            return Get(GetDbQuery(filter, additionalJoins), parameters, null);
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null tool id means no row matched, for example through a left join from a parent
            // getter, and yields null.
            int? toolId = ReadNullableInt(dr, "ToolId");
            if (toolId == null)
            {
                return null;
            }

            return new WcfIdRelation()
            {
                Id1 = toolId.Value,
                Id2 = ReadInt(dr, "EmployeeId")
            };

        }

    }
}
