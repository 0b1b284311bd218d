/*
 * Loads ScheduledReports rows into WcfScheduledReport objects, filtered by destination group,
 * receiving employee or location subtree. Each filter hands alias-qualified conditions and
 * optional join text to the base GetDbQuery, then runs the query through Get with Int parameters.
 * ExtractFromDataReader casts integer columns onto the ReportTypes, ReportAttachmentTypes and
 * Languages enums and leaves optional columns nullable.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfScheduledReportGetter : AbstractGetter<WcfScheduledReport>
    {
        public override string Table { get; } = "ScheduledReports";

        protected override string LocalAlias { get; } = "sr";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "Id",
            "LocationID",
            "Description",
            "ReportStandardID",
            "ReportCustomID",
            "AttachmentType",
            "DestEmployeeID",
            "DestGroupID",
            "Language",
            "DateTimeFormat",
            "TimeZoneID",
            "TimeOfDayMinutes",
            "DayOfWeek",
            "DayOfMonth",
        };

        public WcfScheduledReportGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        { }

        public List<WcfScheduledReport> FilterByDestinationGroupId(int destGroupId)
        {
            var filters = new List<string>()
            {
                $"{Alias}.DestGroupID = @destGroupId",
            };
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@destGroupId", SqlDbType.Int, destGroupId)
            };
            var query = GetDbQuery(filters);
            return Get(query, parameters);
        }

        /// <summary>
        /// Runs two queries and concatenates the results: first reports addressed directly to the
        /// employee, then reports addressed to a group the employee belongs to. No duplicates are
        /// removed, so a report naming both the employee and one of their groups is returned twice.
        /// </summary>
        public List<WcfScheduledReport> FilterByReceivingEmployeeId(int destEmployeeId)
        {
            var filters = new List<string>()
            {
                $"{Alias}.DestEmployeeID = @destEmployeeId",
            };
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, destEmployeeId)
            };
            var items = Get(GetDbQuery(filters), parameters);
            // The join alias is derived from Alias so it stays distinct from other tables in the
            // same query.
            var joins = $"INNER JOIN Employees_Groups {Alias}_eg ON {Alias}_eg.GroupId = {Alias}.DestGroupID";
            filters = new List<string>()
            {
                $"{Alias}_eg.EmployeeId = @destEmployeeId",
            };
            parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@destEmployeeId", SqlDbType.Int, destEmployeeId)
            };
            items.AddRange(Get(GetDbQuery(filters, joins), parameters));
            return items;
        }

        public List<WcfScheduledReport> FilterByLocationIncludeDescendants(int locationId)
        {
            // LocationsClosure pairs an ancestor location with each descendant, so this keeps
            // reports whose location lies below locationId. Whether reports at locationId itself
            // are included depends on whether the closure holds a row pairing the location with
            // itself.
            var joins = $"INNER JOIN LocationsClosure { Alias }_lc ON { Alias }_lc.Descendant = { Alias }.LocationId";
            var filters = $"{ Alias }_lc.Ancestor = @locationId";
            var parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId)
            };
            return Get(GetDbQuery(filters, joins), parameters);
        }

        public override WcfScheduledReport ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
            {
                return null;
            }

            var sr = new WcfScheduledReport
            {
                Id = id.Value,
                LocationId = ReadInt(dr, "LocationID"),
                Description = ReadString(dr, "Description")
            };

            var reportStandardId = ReadNullableInt(dr, "ReportStandardID");
            // NULL stays null; otherwise the integer is cast to ReportTypes without checking that
            // it names a defined member, so a stored 3 becomes (ReportTypes)3.
            sr.ReportStandardId = (reportStandardId == null) ? default(ReportTypes?) : (ReportTypes)reportStandardId;

            sr.ReportCustomId = ReadNullableInt(dr, "ReportCustomID");
            // Attachment type and language are required columns and are cast straight to their
            // enums, with no range check.
            sr.AttachmentType = (ReportAttachmentTypes)ReadInt(dr, "AttachmentType");
            sr.DestEmployeeId = ReadNullableInt(dr, "DestEmployeeID");
            sr.DestGroupId = ReadNullableInt(dr, "DestGroupID");
            sr.Language = (Languages)ReadInt(dr, "Language");
            sr.DateTimeFormat = ReadString(dr, "DateTimeFormat");
            sr.TimeZoneId = ReadString(dr, "TimeZoneID");
            // Kept as a plain minute count, copied unchanged.
            sr.TimeOfDayMinutes = ReadInt(dr, "TimeOfDayMinutes");
            // Both day fields are nullable and are copied as stored, without checking them against
            // each other.
            sr.DayOfWeek = ReadNullableInt(dr, "DayOfWeek");
            sr.DayOfMonth = ReadNullableInt(dr, "DayOfMonth");
            return sr;
        }
    }
}
