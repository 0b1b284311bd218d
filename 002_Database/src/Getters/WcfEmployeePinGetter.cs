/*
 * Reads the EmployeePins table, where each row is keyed by its EmployeeId and holds a hash and a
 * salt stored as strings, and turns each row into a WcfEmployeePin. The primary-key filter and the
 * max-ID lookup both use EmployeeId. Asking for a next available local ID throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfEmployeePinGetter : AbstractGetter<WcfEmployeePin>
    {
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "EmployeeId",
            "Hash",
            "Salt"
        };

        //Constructor
        public WcfEmployeePinGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        public override string Table => "EmployeePins";
        protected override string LocalAlias => "ep";

        internal override string PrimaryKey
        {
            get { return Alias + "_EmployeeId"; }
        }

        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
        {
            return new List<Tuple<string, DbParameter>> { new Tuple<string, DbParameter>(
                Alias + ".EmployeeId = @targetId", DalFactory.GetDbParameter("@targetId", SqlDbType.Int, key))};
        }

        /// <summary>
        /// The maximum is taken over the EmployeeId column.
        /// </summary>
        public override int GetMaxId()
        {
            return GetMaxId("EmployeeId");
        }

        public override int GetNextAvailableLocalId()
        {
            throw new System.NotSupportedException();
        }

        protected override string OrderBy => base.OrderBy;

        //Method to get WCFEmployeePin object from sqlDataReader
        public override WcfEmployeePin ExtractFromDataReader(DbDataReader dr)
        {
            // A null EmployeeId means no row, so the method returns null. Otherwise the hash and
            // salt are passed to the object just as they were read.
            int? employeeId = ReadNullableInt(dr, "EmployeeId");
            if (employeeId == null)
            {
                return null;
            }
            var hash = ReadString(dr, "Hash");
            var salt = ReadString(dr, "Salt");
            return new WcfEmployeePin(employeeId.Value, hash, salt);
        }

    }
}
