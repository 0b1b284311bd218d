/*
 * Reads saved reports from Reports into WcfReport objects. One filter lists a given owner's
 * reports, optionally together with reports that have no owner. Another fetches one report by
 * name, either for an owner or among the ownerless reports. Both build predicates and parameters
 * for GetDbQuery and Get, and ExtractFromDataReader maps each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Database.Getters
{
    public class WcfReportGetter : AbstractGetter<ToolControlSystem.Wcf.WcfReport>
    {
        public override string Table => "Reports";

        protected override string LocalAlias => "rep";

        protected override List<string> ColumnNames { get; } = new List<string>
            {
                "Id",
                "Name",
                "Description",
                "ReportType",
                "Owner",
                "Data"
            };

        public WcfReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
                            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        public List<ToolControlSystem.Wcf.WcfReport> FilterByOwnerId(int ownerId, bool includePublicReports)
        {
            // With includePublicReports the text is "({Alias}.Owner IS NULL OR {Alias}.Owner =
            // @employeeId)", otherwise "({Alias}.Owner = @employeeId)". The parentheses keep the
            // OR grouped.
            List<string> predicate = new List<string>
                {
                    $"({(includePublicReports ? $"{Alias}.Owner IS NULL OR " : string.Empty)}{Alias}.Owner = @employeeId)"
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, ownerId),
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            return Get(dbQuery, parameters);
        }

        public ToolControlSystem.Wcf.WcfReport GetByNameForOwnerId(string name, int? ownerId)
        {
            List<string> predicate = new List<string>
                {
                    $"{Alias}.Name = @name",
                    $"{Alias}.Owner {(ownerId.HasValue ? "= @ownerId " : "IS NULL")}"
                };

            List<DbParameter> parameters = new List<DbParameter>
            {
                DalFactory.GetDbParameter("@ownerId", SqlDbType.Int, ownerId != null ? ownerId.GetValueOrDefault() : (object)DBNull.Value),
                DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? string.Empty)
            };

            var dbQuery = GetDbQuery(predicate, null, null);
            // Only the first matching report is returned, or null when none match.
            return Get(dbQuery, parameters).FirstOrDefault();
        }

        public override ToolControlSystem.Wcf.WcfReport ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id is null)
            {
                return null;
            }

            // ReportType is stored as an int and cast to ReportTypes. Every report read here is
            // built with delete set to false.
            return new ToolControlSystem.Wcf.WcfReport(id.Value,
                                         ReadString(dr, "Name"),
                                         ReadString(dr, "Description"),
                                         (ToolControlSystem.Enums.ReportTypes)ReadInt(dr, "ReportType"),
                                         ReadNullableInt(dr, "Owner"),
                                         ReadString(dr, "Data"),
                                         delete: false);
        }
    }
}
