/*
 * Writes per-tool maintenance rows to the ToolMaintenance table over a connection supplied by the
 * caller, with each row keyed by the pair of ToolID and MasterMaintenanceID. Single-row writes
 * build their SQL with DalFactory.GetDbCommand and fill it from the shared AddParameters helper.
 * The list overload instead gathers rows into a DataTable for DalFactory.BulkInsert. Update acts
 * as an upsert, and when the constructor flag is set it can recompute the warning date from the
 * master maintenance's WarningDays before writing. The remaining methods rewrite or delete rows in
 * sets: by master maintenance, by tool, or by deactivated tool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ToolMaintenanceDb : IDbUpdater<WcfToolMaintenance>, IDbUpdaterBulk<WcfToolMaintenance>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, Update replaces the caller's WarningDate with one derived from the master
        /// maintenance's WarningDays; when false, the given WarningDate is written as is.
        /// </summary>
        private readonly bool mManuallyCalculateWarningDateOnUpdate = false;

        public ToolMaintenanceDb(DbConnection dbConnection, bool manuallyCalculateWarningDateOnUpdate = false)
        {
            mDbConnection = dbConnection;
            mManuallyCalculateWarningDateOnUpdate = manuallyCalculateWarningDateOnUpdate;
        }

        public void Add(WcfToolMaintenance toolMaintenance)
        {
            const string xaml = @"INSERT INTO ToolMaintenance
(
    ToolID,
    MasterMaintenanceID,
    DateLastMaintenance,
    Cycles,
    Uses,
    Issues,
    DueDate,
    WarningDate
)
VALUES
(
    @toolId,
    @masterMaintenanceId,
    @dateLastMaintenance,
    @cycles,
    @uses,
    @issues,
    @dueDate,
    @warningDate
)";

            // The statement inserts exactly one row from the item's values, so calling it again
            // with the same ToolID and MasterMaintenanceID pair tries to insert a second row
            // rather than updating the first.
            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddParameters(command, toolMaintenance);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a set of tool maintenances for all instances of the tool Id
        /// </summary>
        public void AddForAllMasterToolInstances(WcfToolMaintenance toolMaintenance, int masterToolId)
        {
            // Copies the same maintenance values to every active tool under the master tool: one
            // row per Tools entry whose MasterToolID matches and whose Deactivated flag is 0, with
            // ToolID taken from that tool. If no such tool exists, nothing is inserted.
            const string xaml = @"INSERT INTO ToolMaintenance
(
   ToolID
  ,MasterMaintenanceID
  ,DateLastMaintenance
  ,Cycles
  ,Uses
  ,Issues
  ,DueDate
  ,WarningDate
)
SELECT
   t.ID
  ,@masterMaintenanceId
  ,@dateLastMaintenance
  ,@cycles
  ,@uses
  ,@issues
  ,@dueDate
  ,@warningDate
FROM Tools t WHERE t.MasterToolID = @masterToolID AND t.Deactivated = 0
";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddParameters(command, toolMaintenance);
                // @masterToolID is added after the shared parameters because only this statement's
                // filter reads it.
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, masterToolId));

                command.ExecuteNonQuery();
            }
        }

        public void DeleteForToolInstances(int masterMaintenanceID)
        {
            // Removes the rows of every tool for one master maintenance, not just one tool's row;
            // Delete narrows this to a single ToolID.
            const string xaml = @"DELETE FROM ToolMaintenance WHERE ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, masterMaintenanceID));
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfToolMaintenance> maints)
        {
            var masterMaintenanceDb = new MasterMaintenanceDb(mDbConnection, false);

            using (var dataTable = new DataTable())
            {
                // Rows are filled by position in Rows.Add below, so the column order here must
                // match that argument order; the names are the ToolMaintenance columns handed to
                // BulkInsert.
                dataTable.Columns.Add("ToolID", typeof(int));
                dataTable.Columns.Add("MasterMaintenanceID", typeof(int));
                dataTable.Columns.Add("DateLastMaintenance", typeof(DateTime));
                dataTable.Columns.Add("Cycles", typeof(int));
                dataTable.Columns.Add("Uses", typeof(int));
                dataTable.Columns.Add("Issues", typeof(int));
                dataTable.Columns.Add("DueDate", typeof(DateTime));
                dataTable.Columns.Add("WarningDate", typeof(DateTime));

                for (var i = 0; i < maints.Count; i++)
                {
                    dataTable.Rows.Add(
                        maints[i].ToolId,
                        maints[i].MasterMaintenanceId,
                        maints[i].DateLastMaintenance,
                        maints[i].Cycles,
                        maints[i].Uses,
                        maints[i].Issues,
                        maints[i].DueDate,
                        maints[i].WarningDate);
                }

                // All rows go in one BulkInsert call, and no WarningDate is computed here, so each
                // item's own WarningDate is stored.
                DalFactory.BulkInsert(mDbConnection, "ToolMaintenance", dataTable);
            }
        }

        /// <summary>
        /// Fetches the warning date. Returns null if a warning date could not be calculated.
        /// </summary>
        private DateTime? GetWarningDate(WcfToolMaintenance toolMaintenance, MasterMaintenanceDb masterMaintenanceDb)
        {
            DateTime? result = null;

            // Without a DueDate there is nothing to count back from, so the result stays null.
            if (toolMaintenance.DueDate.HasValue)
            {
                // Queries the master maintenance on each call, so Update makes one extra query
                // whenever the flag is on.
                var masterMaintenance = masterMaintenanceDb.GetById(toolMaintenance.MasterMaintenanceId);

                if (masterMaintenance?.WarningDays != null)
                {
                    // Counts back WarningDays whole days from DueDate; WarningDays 5 gives the
                    // same time of day five days earlier, and a negative value lands after
                    // DueDate.
                    result = toolMaintenance.DueDate.Value - TimeSpan.FromDays(masterMaintenance.WarningDays.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// The override is null both when the flag is off and when GetWarningDate cannot compute a
        /// date, and in either case AddParameters falls back to the item's own WarningDate.
        /// </summary>
        public void Update(WcfToolMaintenance toolMaintenance)
        {
            // Manually calculate and overwrite the warningDate if applicable
            DateTime? warningDateOverride =
                !mManuallyCalculateWarningDateOnUpdate
                    ? (DateTime?)null
                    : GetWarningDate(toolMaintenance, new MasterMaintenanceDb(mDbConnection, false));

            // One command acts as an upsert. The UPDATE changes the matching row, then the INSERT
            // adds a row only when none exists for this ToolID and MasterMaintenanceID, so a
            // missing row is created and an existing one is not duplicated. The key columns
            // themselves are never changed.
            const string xaml = @"UPDATE ToolMaintenance
SET
    DateLastMaintenance = @dateLastMaintenance,
    Cycles = @cycles,
    Uses = @uses,
    Issues = @issues,
    DueDate = @dueDate,
    WarningDate = @warningDate
WHERE ToolMaintenance.ToolID = @toolId AND ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId;
            
INSERT INTO ToolMaintenance
(
   ToolID
  ,MasterMaintenanceID
  ,DateLastMaintenance
  ,Cycles
  ,Uses
  ,Issues
  ,DueDate
  ,WarningDate
)
SELECT
   @toolId
  ,@masterMaintenanceId
  ,@dateLastMaintenance
  ,@cycles
  ,@uses
  ,@issues
  ,@dueDate
  ,@warningDate
WHERE NOT EXISTS (SELECT 1 FROM ToolMaintenance
WHERE ToolMaintenance.ToolID = @toolId AND ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId);";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                AddParameters(command, toolMaintenance, warningDateOverride);
                command.ExecuteNonQuery();
            }
        }

        public void UpdateWarningDateForAllMasterMaintInstances(int? newWarningDays, int masterMaintID)
        {
            string xaml;
            // Negating turns the offset into days to add to DueDate. WarningDays 7 becomes -7,
            // putting WarningDate seven days before DueDate; WarningDays -3 becomes 3, three days
            // after.
            if (newWarningDays != null)
            {
                // If negative int, then combine with plus.
                // if positive int, then combine with minus.
                // if zero, then combine with minus.
                newWarningDays = newWarningDays * (-1);
            }

            // Date arithmetic differs by engine, so the statement is chosen by
            // DalFactory.SQLEngine; any other engine throws NotImplementedException before any SQL
            // runs.
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    if (newWarningDays != null)
                    {
                        // DATEADD with the dd part adds @newWarningDays days to each row's own
                        // DueDate; a row with a null DueDate gets a null WarningDate.
                        xaml = @"UPDATE ToolMaintenance SET WarningDate = DATEADD(dd, @newWarningDays, DueDate) WHERE ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";
                    }
                    else
                    {
                        // A null WarningDays clears WarningDate on every row of this master
                        // maintenance.
                        xaml = @"UPDATE ToolMaintenance SET WarningDate = NULL WHERE ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";
                    }
                    break;
                case DalFactory.SQLEngineType.SQLite:
                    if (newWarningDays != null)
                    {
                        // SQLite's DATETIME takes the offset as a modifier string, so the negated
                        // value is written into the text; -7 yields the modifier '-7 days'.
                        xaml = $@"UPDATE ToolMaintenance SET WarningDate = DATETIME(DueDate, '{newWarningDays.Value} days') WHERE ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";
                    }
                    else
                    {
                        xaml = @"UPDATE ToolMaintenance SET WarningDate = NULL WHERE ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, masterMaintID));
                command.Parameters.Add(DalFactory.GetDbParameter("@newWarningDays",      SqlDbType.Int, newWarningDays ?? (object)DBNull.Value));

                command.ExecuteNonQuery();
            }
        }

		public void Delete(WcfToolMaintenance toolMaintenance)
		{
			// Removes only the row for this one tool and master maintenance pair; the item's other
			// fields play no part.
			const string xaml = @"DELETE FROM ToolMaintenance WHERE ToolMaintenance.ToolID = @toolId AND ToolMaintenance.MasterMaintenanceID = @masterMaintenanceId";

			using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
			{
				command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolMaintenance.ToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@masterMaintenanceId", SqlDbType.Int, toolMaintenance.MasterMaintenanceId));

				command.ExecuteNonQuery();
			}
		}

        public void DeleteAllAssignedToDeactivatedTools()
        {
            // The subquery collects the ToolID of each maintenance row whose tool has Deactivated
            // = 1, and the outer DELETE removes all rows for those tools.
            const string xaml = @"
DELETE FROM ToolMaintenance
WHERE ToolId IN (
  SELECT ToolId FROM ToolMaintenance tm
  INNER JOIN Tools
    ON (Tools.ID = tm.ToolID and Tools.Deactivated = 1 ))";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all tool maintenances for a tool that have been assigned to it.
        /// </summary>
        /// <param name="toolId">Id of the tool to delete all tool maintenances for</param>
        public void DeleteAllForToolId(int toolId)
        {
            const string xaml = "DELETE FROM ToolMaintenance WHERE ToolMaintenance.ToolID = @toolId";

            using (var command = DalFactory.GetDbCommand(xaml, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));

                command.ExecuteNonQuery();
            }
        }

        private static void AddParameters(DbCommand command, WcfToolMaintenance toolMaintenance, DateTime? warningDateOverride = null)
        {
            // null values will be handled by the DB
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId",                 SqlDbType.Int,      toolMaintenance.ToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterMaintenanceId",    SqlDbType.Int,      toolMaintenance.MasterMaintenanceId));
			command.Parameters.Add(DalFactory.GetDbParameter("@dateLastMaintenance",    SqlDbType.DateTime, toolMaintenance.DateLastMaintenance ?? (object)DBNull.Value));
			command.Parameters.Add(DalFactory.GetDbParameter("@cycles",                 SqlDbType.Int,      toolMaintenance.Cycles  ?? (object)DBNull.Value));
			command.Parameters.Add(DalFactory.GetDbParameter("@uses",                   SqlDbType.Int,      toolMaintenance.Uses    ?? (object)DBNull.Value));
			command.Parameters.Add(DalFactory.GetDbParameter("@issues",                 SqlDbType.Int,      toolMaintenance.Issues  ?? (object)DBNull.Value));
			command.Parameters.Add(DalFactory.GetDbParameter("@dueDate",                SqlDbType.DateTime, toolMaintenance.DueDate ?? (object)DBNull.Value));

            // if no override is passed in, update with the wcfObject param value (which could be null)
            command.Parameters.Add(DalFactory.GetDbParameter("@warningDate", SqlDbType.DateTime, 
                warningDateOverride ?? toolMaintenance.WarningDate ?? (object)DBNull.Value));
        }
    }
}
