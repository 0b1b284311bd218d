/*
 * Reads per-tool maintenance records from ToolMaintenance, keyed by the pair ToolID and
 * MasterMaintenanceID rather than by a single id. Besides plain filters by tool, master
 * maintenance, maintenance type or device location, it finds records in their warning window or
 * already overdue. It does this by joining the master maintenance rules and comparing dates and
 * counters against their thresholds. Joined getters are created with this getter's Alias, so their
 * aliases stay distinct inside the combined query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfToolMaintenanceGetter : AbstractGetter<WcfToolMaintenance, (int ToolId, int MasterToolId)>
    {
        public WcfToolMaintenanceGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null)
            : base(
                dbConnection,
                inheritedAlias,
                leftJoinToParent)
        {
        }


        public override string Table => "ToolMaintenance";

        protected override string LocalAlias => "tm";

        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ToolID",
            "MasterMaintenanceID",
            "DateLastMaintenance",
            "Cycles",
            "Uses",
            "Issues",
            "DueDate",
            "WarningDate"
        };

        /// <summary>
        /// The composite key is given as the two alias-prefixed column names, ToolID and
        /// MasterMaintenanceID.
        /// </summary>
        internal override string PrimaryKey => $"{Alias}_ToolID, {Alias}_MasterMaintenanceID";

        /// <summary>
        /// The second tuple element is compared against MasterMaintenanceID. Both filters are
        /// needed to pin a single record, since one tool can carry several maintenance rows.
        /// </summary>
        internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters((int ToolId, int MasterToolId) key)
        {
            return new List<Tuple<string, DbParameter>>()
            {
                new Tuple<string, DbParameter>($"{Alias}.ToolID = @toolId", DalFactory.GetDbParameter("@toolId", SqlDbType.Int, key.ToolId)),
                new Tuple<string, DbParameter>($"{Alias}.MasterMaintenanceID = @masterMaintenanceID", DalFactory.GetDbParameter("@masterMaintenanceID", SqlDbType.Int, key.MasterToolId))
            };
        }


        public List<WcfToolMaintenance> FilterByWarnedMaintenances(DateTime today)
        {
            // Passing Alias nests the master maintenance getter's alias under this one. The join
            // string below completes its LeftJoin with the ID comparison.
            var mmGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias);
            var join = $"{mmGetter.LeftJoin}.ID = {Alias}.MasterMaintenanceID";
            // A record counts as warned when any one measure is inside its warning band but not
            // yet overdue. For dates that means WarningDate <= today < DueDate. For counters,
            // OverdueIssues 10 with WarningIssues 3 gives a band of 7 to 9 issues, while 10
            // belongs to FilterByOverdueMaintenances. A NULL counter or threshold makes that
            // comparison unknown in SQL, so that measure alone never flags the record.
            var filterBy =
$@"
(
    (({Alias}.WarningDate <= @today)
        AND
    ({Alias}.DueDate > @today))

    OR

    (({Alias}.Issues >= {mmGetter.Alias}.OverdueIssues - {mmGetter.Alias}.WarningIssues)
        AND
    ({Alias}.Issues < {mmGetter.Alias}.OverdueIssues))

    OR

    (({Alias}.Uses >= {mmGetter.Alias}.OverdueUses - {mmGetter.Alias}.WarningUses)
        AND
    ({Alias}.Uses < {mmGetter.Alias}.OverdueUses))

    OR

    (({Alias}.Cycles >= {mmGetter.Alias}.OverdueMaintCycles - {mmGetter.Alias}.WarningMaintCycles)
        AND
    ({Alias}.Cycles < {mmGetter.Alias}.OverdueMaintCycles))
)";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@today", SqlDbType.DateTime, today),
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }

        public List<WcfToolMaintenance> FilterByOverdueMaintenances(DateTime today)
        {
            var mmGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias);
            var join = $"{mmGetter.LeftJoin}.ID = {Alias}.MasterMaintenanceID";
            // A record is overdue when any counter has reached its overdue threshold or DueDate is
            // today or earlier. It is also overdue when it has never been maintained and has no
            // due date, yet its master rule sets OverdueDays.
            var filterBy =
$@"
            (
                ({Alias}.DateLastMaintenance IS NULL AND {Alias}.DueDate IS NULL AND {mmGetter.Alias}.OverdueDays IS NOT NULL)
                    OR
                ({Alias}.DueDate <= @today)
                    OR
                ({Alias}.Issues >= {mmGetter.Alias}.OverdueIssues)
                    OR
                ({Alias}.Uses >= {mmGetter.Alias}.OverdueUses)
                    OR
                ({Alias}.Cycles >= {mmGetter.Alias}.OverdueMaintCycles)
            )";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@today", SqlDbType.DateTime, today),
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }

        public List<WcfToolMaintenance> FilterByDeviceLocationId(int deviceLocationId)
        {
            // Nests a WcfToolGetter under this Alias so the filter can reach the tool's
            // DeviceLocationId through toolGetter.Alias.
            var toolGetter = new WcfToolGetter(mDbConnection, Alias);
            var join = $"{toolGetter.LeftJoin}.ID = {Alias}.ToolID";
            var filterBy = $"{toolGetter.Alias}.DeviceLocationId = @deviceLocationId";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId)
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }

        public List<WcfToolMaintenance> FilterByToolId(int toolId)
        {
            var filterBy = $"{Alias}.ToolID = @toolId";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId)
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfToolMaintenance> FilterByMasterMaintenanceId(int masterMaintenanceId)
        {
            var filterBy = $"{Alias}.MasterMaintenanceID = @masterMaintenanceId";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, masterMaintenanceId),
            };

            return Get(GetDbQuery(filterBy), dbParameters);
        }

        public List<WcfToolMaintenance> FilterByMaintenanceType(int maintenanceTypeId)
        {
            // The INNER join drops records whose MasterMaintenanceID has no MasterMaintenance row,
            // and it exposes MaintenanceTypeID for the filter.
            var join = $"INNER JOIN MasterMaintenance mm ON {Alias}.MasterMaintenanceID = mm.ID";
            var filterBy = $"mm.MaintenanceTypeID = @maintenanceTypeID";
            var dbParameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@maintenanceTypeID", SqlDbType.Int, maintenanceTypeId),
            };

            return Get(GetDbQuery(filterBy, join), dbParameters);
        }

        public WcfToolMaintenance GetByToolIdAndMasterMaintenanceId(int toolId, int masterMaintenanceId)
        {
            // Builds the composite key tuple and relies on GetPrimaryKeyFilters for the two
            // conditions.
            return GetByPrimaryKey((toolId, masterMaintenanceId));
        }

        public override WcfToolMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            // A NULL ToolID, such as a row where a left join found no record, yields null.
            Nullable<int> toolId = ReadNullableInt(dr, "ToolID");
            if (!toolId.HasValue)
                return null;

            var masterMaintenanceID = ReadInt(dr, "MasterMaintenanceID");
            var dateLastMaintenance = ReadNullableDateTime(dr, "DateLastMaintenance");

            Nullable<int> cycles = ReadNullableInt(dr, "Cycles");
            var uses = ReadNullableInt(dr, "Uses");
            var issues = ReadNullableInt(dr, "Issues");
            var dueDate = ReadNullableDateTime(dr, "DueDate");
            var warningDate = ReadNullableDateTime(dr, "WarningDate");

            return new WcfToolMaintenance()
            {
                ToolId = toolId.Value,
                MasterMaintenanceId = masterMaintenanceID,
                DateLastMaintenance = dateLastMaintenance,
                Cycles = cycles.HasValue ? (Nullable<uint>)cycles.GetValueOrDefault() : null,
                Uses = uses.HasValue ? (Nullable<uint>)uses.GetValueOrDefault() : null,
                Issues = issues.HasValue ? (Nullable<uint>)issues.GetValueOrDefault() : null,
                DueDate = dueDate,
                WarningDate = warningDate
            };
        }
    }
}
