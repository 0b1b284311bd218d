/*
 * Reads the EmployeeCertifications table into WcfIdRelation pairs with Id1 the employee id and Id2
 * the certification id, the reverse of AssignedToolsGetter, where the employee is Id2. The pair is
 * the composite key, and lookups can filter by either id.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class EmployeeCertificationsGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
    {
        public override string Table { get; } = "EmployeeCertifications";
        protected override string LocalAlias { get; } = "ec";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "EmployeeId",
            "CertificationId"
        };

        public EmployeeCertificationsGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                    : base(dbConnection, inheritedAlias, leftJoinToParent)
        {

        }

        internal override string PrimaryKey { get { return Alias + "_EmployeeId, " + Alias + "_CertificationId"; } }

        /// <summary>
        /// A null key becomes zero for both parameters instead of failing.
        /// </summary>
        internal override List<System.Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key)
        {
            return new List<System.Tuple<string, DbParameter>>()
                {
                    new System.Tuple<string, DbParameter>(Alias + ".EmployeeId = @employeeId", DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, key?.Id1 ?? 0)),
                    new System.Tuple<string, DbParameter>(Alias + ".CertificationId = @certificationId", DalFactory.GetDbParameter("@certificationId", SqlDbType.Int, key?.Id2 ?? 0))
                };
        }

        public List<WcfIdRelation> FilterByEmployeeId(int includedEmployeeId)
        {
            List<string> filters = new List<string>() { Alias + ".EmployeeId = @employeeId" };
            // The parameter name must match the @employeeId placeholder in the filter text.
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, includedEmployeeId)
            };

            return Get(GetDbQuery(filters), parameters, null);
        }

        public List<WcfIdRelation> FilterByCertificationId(int includedCertificationId)
        {
            List<string> filters = new List<string>() { Alias + ".CertificationId = @certificationId" };
            // The parameter name must match the @certificationId placeholder in the filter text.
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@certificationId", SqlDbType.Int, includedCertificationId)
            };
            
            return Get(GetDbQuery(filters), parameters, null);
        }

        public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
        {
            // A null employee id means no row, for example an unmatched left join, so no relation
            // is returned.
            int? employeeId = ReadNullableInt(dr, "EmployeeId");
            if (employeeId == null)
            {
                return null;
            }

            return new WcfIdRelation()
            {
                Id1 = employeeId.Value,
                Id2 = ReadInt(dr, "CertificationId")
            };

        }

    }
}
