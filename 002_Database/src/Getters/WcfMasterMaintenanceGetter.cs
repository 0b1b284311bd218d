/*
 * Maps MasterMaintenance rows into WcfMasterMaintenance objects. Each row links a master tool and
 * a maintenance type to a set of overdue and warning counts. ColumnNames lists what the query
 * selects, and ExtractFromDataReader reads each of those columns back by the same name. No joins
 * or extra filters are added.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfMasterMaintenanceGetter : AbstractGetter<WcfMasterMaintenance>
    {
        public override string Table => "MasterMaintenance";
        protected override string LocalAlias => "mm";
        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID", "MasterToolID", "MaintenanceTypeID", "OverdueDays", "OverdueMaintCycles", "OverdueUses",
            "OverdueIssues", "WarningDays", "WarningMaintCycles", "WarningUses", "WarningIssues", "InitialOverdueDays"
        };

        /// <summary>
        /// inheritedAlias and leftJoinToParent are passed through so this getter can be placed as a
        /// joined table inside another getter's query, the way other getters embed their joined
        /// getters.
        /// </summary>
        public WcfMasterMaintenanceGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>Not supported because this table contains an auto-incremented id in the detination database</summary>
        public override int GetNextAvailableLocalId() { throw new System.NotSupportedException(); }

        /// <summary>Extracts the object</summary>
        /// <param name="dr">The open datareader</param>
        /// <returns>The specific object filled with values</returns>
        public override WcfMasterMaintenance ExtractFromDataReader(DbDataReader dr)
        {
            // A null ID returns null without reading the rest. MasterToolID and MaintenanceTypeID
            // are read as plain ints, while every count column is read as nullable, so an unset
            // value stays null instead of becoming 0.
            var id = ReadNullableInt(dr, "ID");
            if (id == null) return null;

            return new WcfMasterMaintenance()
            {
                Id = id.Value,
                MasterToolId = ReadInt(dr, "MasterToolID"),
                MaintenanceTypeId = ReadInt(dr, "MaintenanceTypeID"),
                OverdueDays = ReadNullableInt(dr, "OverdueDays"),
                OverdueMaintCycles = ReadNullableInt(dr, "OverdueMaintCycles"),
                OverdueUses = ReadNullableInt(dr, "OverdueUses"),
                OverdueIssues = ReadNullableInt(dr, "OverdueIssues"),
                WarningDays = ReadNullableInt(dr, "WarningDays"),
                WarningMaintCycles = ReadNullableInt(dr, "WarningMaintCycles"),
                WarningUses = ReadNullableInt(dr, "WarningUses"),
                WarningIssues = ReadNullableInt(dr, "WarningIssues"),
                InitialOverdueDays = ReadNullableInt(dr, "InitialOverdueDays")
            };
        }
    }
}
