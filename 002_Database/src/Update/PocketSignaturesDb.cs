/*
 * Stores and reads rows of the PocketSignatures table over one shared DbConnection, building every
 * command through DalFactory. The single-row Add, Update and UpdateConstants write the row first
 * and then pass the pocket id to CreatePendingUpdate. CreatePendingUpdate records a pending update
 * only when a device location id was supplied and the id is at or above
 * TableCreation.LOCAL_RESERVED_ID_LIMIT. The bulk Add and Delete record no pending update.
 * UpsertList reads each pocket's row to choose between inserting and updating it. Reads map rows
 * through ExtractFromDataReader, while RefreshCache fills a PocketDetectionCache from the pocket's
 * master tool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class PocketSignaturesDb : IDbUpdater<WcfPocketSignature>, IDbUpdaterBulk<WcfPocketSignature>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When null, CreatePendingUpdate records nothing. When set, it becomes the LocationId of
        /// every pending update this instance records.
        /// </summary>
        private readonly int? mDeviceLocationId;

        public PocketSignaturesDb(DbConnection dbConnection, int? deviceLocationId)
        {
            mDbConnection = dbConnection;
            mDeviceLocationId = deviceLocationId;
        }

        public void Add(WcfPocketSignature item)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO PocketSignatures
            (
                PocketID,
                TimeUpdated,
                TrainingType,
                Signature,
                Constants
            )
            VALUES
            (
                @pocketID,
                @timeUpdated,
                @trainingType,
                @signature,
                @constants
            )", mDbConnection))
            {
                // AddParams binds all five columns, including @pocketID, so the same helper serves
                // both this INSERT and the UPDATE in Update.
                AddParams(command, item);
                command.ExecuteNonQuery();
            }

            // Runs only after the insert has executed, so a failed insert throws before any
            // pending update is recorded.
            CreatePendingUpdate(item.PocketID);
        }

        /// <summary>
        /// Builds an in-memory DataTable whose column names and types mirror the table and hands it
        /// to DalFactory.BulkInsert in one call. No pending updates are recorded here. An empty
        /// list yields a table with no rows.
        /// </summary>
        public void Add(List<WcfPocketSignature> items)
        {
            using (var table = new System.Data.DataTable())
            {
                table.Columns.Add("PocketID", typeof(Int32));
                table.Columns.Add("TimeUpdated", typeof(DateTime));
                table.Columns.Add("TrainingType", typeof(Int32));
                table.Columns.Add("Signature", typeof(string));
                table.Columns.Add("Constants", typeof(string));

                for (var i = 0; i < items.Count; i++)
                {
                    // Row values are positional, so their order must match the Columns.Add calls
                    // above.
                    table.Rows.Add(
                        items[i].PocketID,
                        items[i].TimeUpdated,
                        items[i].TrainingType,
                        items[i].Signature,
                        items[i].Constants);
                }

                DalFactory.BulkInsert(mDbConnection, "PocketSignatures", table);
            }
        }

        /// <summary>
        /// If no row has this PocketID, the UPDATE changes nothing, but CreatePendingUpdate is
        /// still called afterwards.
        /// </summary>
        public void Update(WcfPocketSignature item)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE PocketSignatures
            SET
                TimeUpdated = @timeUpdated,
                TrainingType = @trainingType,
                Signature = @signature,
                Constants = @constants
            WHERE PocketID = @pocketID", mDbConnection))
            {
                AddParams(command, item);
                command.ExecuteNonQuery();
            }

            CreatePendingUpdate(item.PocketID);
        }

        /// <summary>
        /// Changes only the Constants column and leaves the other columns as they were. Like
        /// Update, it then calls CreatePendingUpdate.
        /// </summary>
        public void UpdateConstants(int pocketId, string constants)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE PocketSignatures
            SET Constants = @constants
            WHERE PocketID = @pocketID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pocketID", SqlDbType.Int, pocketId));
                command.Parameters.Add(DalFactory.GetDbParameter("@constants", SqlDbType.NVarChar, constants));

                command.ExecuteNonQuery();
            }

            CreatePendingUpdate(pocketId);
        }

        private void CreatePendingUpdate(int pocketId)
        {
            // Both conditions must hold. Without a device location id nothing is recorded, and ids
            // below the limit are skipped. The timestamp is taken in UTC.
            if (mDeviceLocationId.HasValue && pocketId >= TableCreation.LOCAL_RESERVED_ID_LIMIT) // Ignore fixed pockets
            {
                var pendingUpdate = new WcfPendingUpdate
                {
                    UpdateType = PendingUpdateTypes.PocketSignature,
                    UpdateId = pocketId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mDeviceLocationId.Value,
                };

                // A new PendingUpdateDb is created on the same connection for each recorded
                // update.
                var pendingUpdateDb = new PendingUpdateDb(mDbConnection);
                pendingUpdateDb.UpdateForDevice(pendingUpdate);
            }
        }
        /// <summary>
        /// Issues one SELECT per item before writing it, and each branch records its own pending
        /// update. If the list holds the same PocketID twice, the first copy is inserted and the
        /// second finds that row and updates it.
        /// </summary>
        public void UpsertList(List<WcfPocketSignature> items)
        {
            foreach (var wcfPocketSignature in items)
            {
                if (GetByPocketId(wcfPocketSignature.PocketID) == null)
                {
                    Add(wcfPocketSignature);
                }
                else
                {
                    Update(wcfPocketSignature);
                }
            }
        }

        /// <summary>
        /// Removes the row only and records no pending update.
        /// </summary>
        public void Delete(int pocketId)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM PocketSignatures WHERE PocketID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, pocketId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when the pocket has no signature. UpsertList
        /// relies on that null to choose Add.
        /// </summary>
        public WcfPocketSignature GetByPocketId(int pocketId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM PocketSignatures WHERE PocketID = @targetID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, pocketId));
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return ExtractFromDataReader(dr);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public List<WcfPocketSignature> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM PocketSignatures", mDbConnection))
            {
                using (var dr = command.ExecuteReader())
                {
                    var signatures = new List<WcfPocketSignature>();
                    while (dr.Read())
                    {
                        signatures.Add(ExtractFromDataReader(dr));
                    }
                    return signatures;
                }
            }
        }

        public List<WcfPocketSignature> GetListForDrawer(int drawerNumber)
        {
            // The inner join drops signatures whose PocketID has no Pockets row, so only pockets
            // of the given drawer are returned.
            using (var command = DalFactory.GetDbCommand(@"SELECT ps.* FROM PocketSignatures ps INNER JOIN Pockets p ON p.ID = ps.PocketID WHERE p.Drawer = @drawerNumber ", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@drawerNumber", SqlDbType.Int, drawerNumber));
                using (var dr = command.ExecuteReader())
                {
                    var signatures = new List<WcfPocketSignature>();
                    while (dr.Read())
                    {
                        signatures.Add(ExtractFromDataReader(dr));
                    }
                    return signatures;
                }
            }
        }

        /// <summary>
        /// Looks up the pocket named by cache.PocketID. If the pocket or its master tool is
        /// missing, no row is read and the cache is left unchanged. Tolerance falls back in order
        /// from the pocket's own value to the master tool's DefaultTolerance to the
        /// defaultTolerance argument. For example, a null pocket Tolerance with DefaultTolerance 5
        /// gives 5, and both null gives defaultTolerance.
        /// </summary>
        public void RefreshCache(PocketDetectionCache cache, int defaultTolerance)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT mt.PartNumber, mt.DefaultTolerance, p.Tolerance FROM
              Pockets p INNER JOIN MasterTools mt ON mt.ID = p.MasterToolId
              WHERE p.ID = @pocketId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pocketId", SqlDbType.Int, cache.PocketID));
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        cache.PartNumber = Convert.ToString(dr["PartNumber"]);
                        cache.Tolerance = Convert.IsDBNull(dr["Tolerance"])
                            ? (Convert.IsDBNull(dr["DefaultTolerance"])
                                ? defaultTolerance
                                : Convert.ToInt32(dr["DefaultTolerance"]))
                            : Convert.ToInt32(dr["Tolerance"]);
                    }
                }
            }
        }

        private void AddParams(DbCommand command, WcfPocketSignature item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@pocketID", SqlDbType.Int, item.PocketID));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeUpdated", SqlDbType.DateTime, item.TimeUpdated));
            command.Parameters.Add(DalFactory.GetDbParameter("@trainingType", SqlDbType.Int, item.TrainingType));
            command.Parameters.Add(DalFactory.GetDbParameter("@signature", SqlDbType.NVarChar, item.Signature));
            command.Parameters.Add(DalFactory.GetDbParameter("@constants", SqlDbType.NVarChar, item.Constants));
        }

        /// <summary>
        /// A database NULL in Constants becomes null, while the other columns are converted
        /// directly. The stored integer TrainingType is cast to PocketTrainingTypes.
        /// </summary>
        private static WcfPocketSignature ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfPocketSignature
            {
                PocketID = Convert.ToInt32(dr["PocketID"]),
                TimeUpdated = Convert.ToDateTime(dr["TimeUpdated"]),
                TrainingType = (PocketTrainingTypes)Convert.ToInt32(dr["TrainingType"]),
                Signature = Convert.ToString(dr["Signature"]),
                Constants = Convert.IsDBNull(dr["Constants"])? null : Convert.ToString(dr["Constants"])
            };
        }
    }
}
