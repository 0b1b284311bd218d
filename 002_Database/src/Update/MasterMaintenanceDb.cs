/*
 * Stores and reads MasterMaintenance rows, each linking a master tool to a maintenance type with
 * optional overdue and warning thresholds. Add and Update share AddParameters, so both statements
 * must use its parameter names. Add supplies @id itself only when keys are not identity-generated,
 * and Update always does. Every read maps rows through ExtractFromDataReader, which turns NULL
 * threshold columns into null values, matching AddParameters writing nulls as DBNull.
 * GetListForMasterToolId also joins through MaintenanceTypes to CustomText and fills each result's
 * CustomText.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Data;

namespace Database.Update
{
    public class MasterMaintenanceDb : IDbUpdater<WcfMasterMaintenance>, IDbUpdaterBulk<WcfMasterMaintenance>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, the database generates IDs and Add writes the new one back onto the object;
        /// when false, the caller's Id is inserted.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public MasterMaintenanceDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public void Add(WcfMasterMaintenance masterMaintenance)
        {
            // With identity keys the ID column and @id drop out and OUTPUT INSERTED.ID is placed
            // before VALUES, so the insert returns the new key as a single value.
            string sql =
                $@"INSERT INTO MasterMaintenance
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                MasterToolID,
                MaintenanceTypeID,
                OverdueDays,
                OverdueMaintCycles,
                OverdueUses,
                OverdueIssues,
                WarningDays,
                WarningMaintCycles,
                WarningUses,
                WarningIssues,
                InitialOverdueDays
                )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @masterToolId,
                @maintenanceTypeId,
                @overdueDays,
                @overdueMaintCycles,
                @overdueUses,
                @overdueIssues,
                @warningDays,
                @warningMaintCycles,
                @warningUses,
                @warningIssues,
                @initialOverdueDays
            )";

            using (DbCommand command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                AddParameters(command, masterMaintenance);

                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterMaintenance.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    // The value from the OUTPUT clause becomes the object's Id, so callers can use
                    // it right after Add.
                    masterMaintenance.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names match MasterMaintenance and hands it to
        /// DalFactory.BulkInsert. The ID column is filled from each item's Id regardless of
        /// mUseIdentityPK.
        /// </summary>
        public void Add(List<WcfMasterMaintenance> masterMaints)
        {
            using (DataTable maint = new DataTable())
            {
                maint.Columns.Add("ID", typeof(int));
                maint.Columns.Add("MasterToolID", typeof(int));
                maint.Columns.Add("MaintenanceTypeID", typeof(int));
                maint.Columns.Add("OverdueDays", typeof(int));
                maint.Columns.Add("OverdueMaintCycles", typeof(int));
                maint.Columns.Add("OverdueUses", typeof(int));
                maint.Columns.Add("OverdueIssues", typeof(int));
                maint.Columns.Add("WarningDays", typeof(int));
                maint.Columns.Add("WarningMaintCycles", typeof(int));
                maint.Columns.Add("WarningUses", typeof(int));
                maint.Columns.Add("WarningIssues", typeof(int));
                maint.Columns.Add("InitialOverdueDays", typeof(int));

                for (int i = 0; i < masterMaints.Count; i++)
                {
                    // Values are given by position, so their order must follow the column order
                    // added above; a new column needs a value at the matching place.
                    maint.Rows.Add(masterMaints[i].Id, masterMaints[i].MasterToolId, masterMaints[i].MaintenanceTypeId,
                        masterMaints[i].OverdueDays, masterMaints[i].OverdueMaintCycles, masterMaints[i].OverdueUses,
                        masterMaints[i].OverdueIssues, masterMaints[i].WarningDays, masterMaints[i].WarningMaintCycles,
                        masterMaints[i].WarningUses, masterMaints[i].WarningIssues, masterMaints[i].InitialOverdueDays);
                }

                DalFactory.BulkInsert(mDbConnection, "MasterMaintenance", maint);
            }
        }

        /// <summary>
        /// Rewrites every column except ID. If no row has that Id, nothing changes and no error is
        /// raised, because the affected-row count is not checked.
        /// </summary>
        public void Update(WcfMasterMaintenance masterMaintenance)
        {
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    $@"UPDATE MasterMaintenance
            SET
                MasterToolID = @masterToolId,
                MaintenanceTypeID = @maintenanceTypeId,
                OverdueDays = @overdueDays,
                OverdueMaintCycles = @overdueMaintCycles,
                OverdueUses = @overdueUses,
                OverdueIssues = @overdueIssues,
                WarningDays = @warningDays,
                WarningMaintCycles = @warningMaintCycles,
                WarningUses = @warningUses,
                WarningIssues = @warningIssues,
                InitialOverdueDays = @initialOverdueDays          
            WHERE MasterMaintenance.ID = @id",
                    mDbConnection))
            {
                AddParameters(command, masterMaintenance);
                // AddParameters leaves out @id, so it is added here for the WHERE clause.
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterMaintenance.Id));

                command.ExecuteNonQuery();
            }
        }

        public void Delete(WcfMasterMaintenance masterMaintenance)
        {
            // Removes only this row; the referenced maintenance type and its custom text stay in
            // place.
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM MasterMaintenance WHERE MasterMaintenance.ID = @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterMaintenance.Id));
                command.ExecuteNonQuery();
            }
        }

        public WcfMasterMaintenance GetById(int id)
        {
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    @"SELECT * FROM MasterMaintenance WHERE ID = @id",
                    mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    // Only the first matching row is read, and null is returned when there is
                    // none.
                    return dr.Read() ? ExtractFromDataReader(dr) : null;
                }
            }
        }

        public List<WcfMasterMaintenance> GetListOfAll()
        {
            // Returns an empty list when the table has no rows.
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT * FROM MasterMaintenance", mDbConnection))
            {
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfMasterMaintenance> retList = new List<WcfMasterMaintenance>();

                    while (dr.Read())
                    {
                        retList.Add(ExtractFromDataReader(dr));
                    }

                    return retList;
                }
            }
        }

        public List<WcfMasterMaintenance> GetListForMasterToolId(int masterToolId)
        {
            // The same index goes to every CustomTextDb call below, so the selected column
            // aliases, the join alias and the reader lookups all refer to the same names.
            uint aliasCount = 0;
            // Inner joins drop any MasterMaintenance row whose maintenance type or custom text is
            // missing, so this can return fewer rows than the tool owns. mm.* keeps the plain
            // column names that ExtractFromDataReader reads.
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT mm.*, " + $@"{CustomTextDb.GetSelectAliases(aliasCount)} FROM MasterMaintenance mm 
INNER JOIN MaintenanceTypes mt ON mt.ID = mm.MaintenanceTypeID
INNER JOIN CustomText AS " + $@"{CustomTextDb.CreateAliasPrefix(aliasCount)} " + @"ON mt.CustomTextID = " + $@"{CustomTextDb.CreateAliasPrefix(aliasCount)}.ID
WHERE MasterToolID = @targetMasterToolId",
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetMasterToolId", SqlDbType.Int, masterToolId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfMasterMaintenance> retList = new List<WcfMasterMaintenance>();

                    while (dr.Read())
                    {
                        WcfMasterMaintenance maint = ExtractFromDataReader(dr);
                        // The custom text comes from the aliased columns of the same reader row,
                        // which takes no second query per item.
                        maint.CustomText = CustomTextDb.ExtractFromDataReader(aliasCount, dr);
                        retList.Add(maint);
                    }

                    return retList;
                }
            }
        }

        private static void AddParameters(DbCommand command, WcfMasterMaintenance masterMaintenance)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterMaintenance.MasterToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeId", SqlDbType.Int, masterMaintenance.MaintenanceTypeId));
            // For example, OverdueDays of 30 is sent as 30, while a null OverdueDays stores NULL
            // in the column.
            command.Parameters.Add(DalFactory.GetDbParameter("@overdueDays", SqlDbType.Int, masterMaintenance.OverdueDays != null ? (int)masterMaintenance.OverdueDays : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@overdueMaintCycles", SqlDbType.Int, masterMaintenance.OverdueMaintCycles != null ? (int)masterMaintenance.OverdueMaintCycles : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@overdueUses", SqlDbType.Int, masterMaintenance.OverdueUses != null ? (int)masterMaintenance.OverdueUses : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@overdueIssues", SqlDbType.Int, masterMaintenance.OverdueIssues != null ? (int)masterMaintenance.OverdueIssues : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@warningDays", SqlDbType.Int, masterMaintenance.WarningDays != null ? (int)masterMaintenance.WarningDays : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@warningMaintCycles", SqlDbType.Int, masterMaintenance.WarningMaintCycles != null ? (int)masterMaintenance.WarningMaintCycles : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@warningUses", SqlDbType.Int, masterMaintenance.WarningUses != null ? (int)masterMaintenance.WarningUses : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@warningIssues", SqlDbType.Int, masterMaintenance.WarningIssues != null ? (int)masterMaintenance.WarningIssues : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@initialOverdueDays", SqlDbType.Int, masterMaintenance.InitialOverdueDays != null ? (int)masterMaintenance.InitialOverdueDays : (object)DBNull.Value));
        }

        /// <summary>
        /// Reads the current row by column name. When maint is passed, that object is filled in
        /// place; otherwise a new one is created and returned.
        /// </summary>
        private static WcfMasterMaintenance ExtractFromDataReader(DbDataReader dr, WcfMasterMaintenance maint = null)
        {
            if (maint == null)
            {
                maint = new WcfMasterMaintenance();
            }

            // ID, MasterToolID and MaintenanceTypeID are read without a DBNull check, so they must
            // hold values.
            maint.Id = Convert.ToInt32(dr["ID"]);
            maint.MasterToolId = Convert.ToInt32(dr["MasterToolID"]);
            maint.MaintenanceTypeId = Convert.ToInt32(dr["MaintenanceTypeID"]);
            // Each threshold is checked for DBNull first; a NULL column gives null, and a stored 7
            // gives 7.
            maint.OverdueDays = Convert.IsDBNull(dr["OverdueDays"]) ? (int?)null : Convert.ToInt32(dr["OverdueDays"]);
            maint.OverdueMaintCycles = Convert.IsDBNull(dr["OverdueMaintCycles"]) ? (int?)null : Convert.ToInt32(dr["OverdueMaintCycles"]);
            maint.OverdueUses = Convert.IsDBNull(dr["OverdueUses"]) ? (int?)null : Convert.ToInt32(dr["OverdueUses"]);
            maint.OverdueIssues = Convert.IsDBNull(dr["OverdueIssues"]) ? (int?)null : Convert.ToInt32(dr["OverdueIssues"]);
            maint.WarningDays = Convert.IsDBNull(dr["WarningDays"]) ? (int?)null : Convert.ToInt32(dr["WarningDays"]);
            maint.WarningMaintCycles = Convert.IsDBNull(dr["WarningMaintCycles"]) ? (int?)null : Convert.ToInt32(dr["WarningMaintCycles"]);
            maint.WarningUses = Convert.IsDBNull(dr["WarningUses"]) ? (int?)null : Convert.ToInt32(dr["WarningUses"]);
            maint.WarningIssues = Convert.IsDBNull(dr["WarningIssues"]) ? (int?)null : Convert.ToInt32(dr["WarningIssues"]);
            maint.InitialOverdueDays = Convert.IsDBNull(dr["InitialOverdueDays"]) ? (int?)null : Convert.ToInt32(dr["InitialOverdueDays"]);

            return maint;
        }
    }
}
