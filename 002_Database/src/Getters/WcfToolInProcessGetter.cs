/*
 * Reads rows of ToolsInProcess into WcfToolInProcess objects. Each query is widened by left joins
 * that add display names for the originator, the responsible and destination employees, the
 * employee the tool is issued to, and the location. The filter methods select by tracking, tool,
 * personal tool or location ids, mostly through the inherited FilterByAlternate and GetByAlternate
 * helpers. ExtractFromDataReader maps each row, joined name columns included, back into an object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfToolInProcessGetter : AbstractGetter<WcfToolInProcess>
    {
        public WcfToolInProcessGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null)
            : base(
               dbConnection,
               inheritedAlias,
               leftJoinToParent)
        {
        }

        public override string Table => "ToolsInProcess";

        protected override string LocalAlias => "tip";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ID",
            "ToolID",
            "PersonalToolID",
            "TrackingID",
            "StartTime",
            "OriginatorID",
            "LocationID",
            "RespEmpID",
            "Compartment",
            "DestLocationId",
            "DestEmpId"
        };

        /// <summary>
        /// Every join is LEFT, so a process row survives even when its employee, issue record or
        /// location is missing. The joined columns for that row are then NULL.
        /// </summary>
        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                getOriginatorEmpJoinedGetter(),
                getRespEmpJoinedGetter(),
                getDestEmpJoinedGetter(),
                getIssuedToolEmpJoinedGetter(),
                getLocationsJoinedGetter()
            };

            IQueryBuilder getOriginatorEmpJoinedGetter()
            {
                // Employees is joined four times in the same query, so each join needs its own
                // alias under Alias, such as {Alias}_OriginatorEmpTable and {Alias}_RespEmpTable.
                var joinedAlias = $"{Alias}_OriginatorEmpTable";
                return new
                    BasicQueryBuilder(
                        $@"LEFT JOIN Employees as {joinedAlias} ON {joinedAlias}.ID = {Alias}.OriginatorID",
                        $"{joinedAlias}.DisplayName AS {Alias}_OrignatorEmpName");
            }

            IQueryBuilder getRespEmpJoinedGetter()
            {
                var joinedAlias = $"{Alias}_RespEmpTable";
                return new
                    BasicQueryBuilder(
                        $@"LEFT JOIN Employees as {joinedAlias} ON {joinedAlias}.ID = {Alias}.RespEmpID",
                        $"{joinedAlias}.DisplayName AS {Alias}_RespEmpName");
            }

            IQueryBuilder getDestEmpJoinedGetter()
            {
                var joinedAlias = $"{Alias}_DestEmpTable";
                return new
                    BasicQueryBuilder(
                        $"LEFT JOIN Employees as {joinedAlias} ON {joinedAlias}.ID = {Alias}.DestEmpID",
                        $"{joinedAlias}.DisplayName AS {Alias}_DestEmpName");
            }

            IQueryBuilder getIssuedToolEmpJoinedGetter()
            {
                var issuedTools = $"{Alias}_IssuedToolTable";
                var issuedToolsEmp = $"{Alias}_IssuedToolEmpTable";
                // Two chained joins: IssuedTools by ToolID, then Employees by that record's
                // EmployeeID. Both the employee ID and the name are selected so ReadNameId can
                // pair them.
                return new
                    BasicQueryBuilder(
                        $@"
                        LEFT JOIN IssuedTools as {issuedTools} ON {issuedTools}.ToolID = {Alias}.ToolID
                        LEFT JOIN Employees as {issuedToolsEmp} ON {issuedToolsEmp}.ID = {issuedTools}.EmployeeID",
                        $@"
                        {issuedToolsEmp}.ID AS {Alias}_IssuedToId,
                        {issuedToolsEmp}.DisplayName AS {Alias}_IssuedToName");
            }

            IQueryBuilder getLocationsJoinedGetter()
            {
                var joinedAlias = $"{Alias}_LocationsTable";
                return new
                    BasicQueryBuilder(
                        $@"LEFT JOIN Locations as {joinedAlias} ON {joinedAlias}.ID = {Alias}.LocationID",
                        $"{joinedAlias}.Name AS {Alias}_LocationDisplayName");
            }
        }

        public List<WcfToolInProcess> FilterByTrackingId(int filterById)
        {
            return FilterByAlternate("TrackingID", filterById);
        }

        public WcfToolInProcess GetByToolId(int targetId)
        {
            return GetByAlternate("ToolID", targetId);
        }

        public WcfToolInProcess GetByPersonalToolId(int targetId)
        {
            return GetByAlternate("PersonalToolID", targetId);
        }

        public List<WcfToolInProcess> FilterByLocationIdOrDestLocationId(int locationId)
        {
            // One parameter is used on both sides of the OR. For example, locationId 5 returns
            // processes currently at location 5 as well as those headed to it.
            var filterBy = $"{Alias}.LocationId = @filterBy OR {Alias}.DestLocationId = @filterBy";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@filterBy", SqlDbType.Int, locationId)
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfToolInProcess> FilterByDestLocationId(int destLocationId)
        {
            return FilterByAlternate("DestLocationId", destLocationId);
        }

        public List<WcfToolInProcess> FilterByLocationId(int locationId)
        {
            return FilterByAlternate("LocationId", locationId);
        }


        /// <summary>
        /// A NULL ID, such as a row where a left join found no process, returns null. Otherwise the
        /// object is filled from base columns plus the joined names, each read under the suffix its
        /// join selected.
        /// </summary>
        public override WcfToolInProcess ExtractFromDataReader(DbDataReader dr)
        {
            Nullable<int> id = ReadNullableInt(dr, "ID");
            if (!id.HasValue)
            {
                return null;
            }

            return new WcfToolInProcess()
            {
                Id = id.Value,
                ToolID = ReadNullableInt(dr, "ToolID"),
                PersonalToolID = ReadNullableInt(dr, "PersonalToolID"),
                TrackingID = ReadNullableInt(dr, "TrackingID"),
                StartTime = ReadDateTime(dr, "StartTime"),
                OriginatorID = ReadInt(dr, "OriginatorID"),
                OriginatorDisplayName = ReadString(dr, "OrignatorEmpName"),
                RespEmpId = ReadInt(dr, "RespEmpID"),
                RespEmpDisplayName = ReadString(dr, "RespEmpName"),
                LocationId = ReadInt(dr, "LocationID"),
                LocationDisplayName = ReadString(dr, "LocationDisplayName"),
                IssuedToEmp = ReadNameId(dr, "IssuedToId", "IssuedToName"),
                Compartment = ReadNullableInt(dr, "Compartment"),
                DestLocationId = ReadNullableInt(dr, "DestLocationId"),
                DestEmpId = ReadNullableInt(dr, "DestEmpId"),
                DestEmpDisplayName = ReadString(dr, "DestEmpName"),
            };
        }
    }
}
