/*
 * Writes Pockets rows one at a time or in bulk, with mUseIdentityPk deciding who supplies the ID.
 * On a service database the ID column is left out of the single-row insert, and the value the
 * database generates is read back into the item. Otherwise the caller's ID is inserted as given.
 * Update and Delete key on the ID, and AddParams binds the same set of values for both single-row
 * writes.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class PocketsDb : IDbUpdaterFull<WcfPocket>, IDbUpdaterBulk<WcfPocket>, IDbDeleteById
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Fixed at construction from isServiceDb; true means the database assigns IDs on
        /// single-row inserts.
        /// </summary>
        private readonly bool mUseIdentityPk;

        public PocketsDb(DbConnection dbConnection, bool isServiceDb)
        {
            mDbConnection = dbConnection;
            mUseIdentityPk = isServiceDb;
        }

        public void Add(WcfPocket item)
        {
            // In identity mode the ID column and the @id placeholder are dropped together, and the
            // DalFactory output and last-row fragments are added so the command returns the new
            // ID. The column list and the VALUES list must stay aligned in both modes.
            string query = @"INSERT INTO Pockets
            (
                " + (mUseIdentityPk ? string.Empty : "ID, ") +
                @"
                LocationID,
                Drawer,
                Tolerance,
                ROIID,
                MasterToolID,
                FoamFilePartNumber,
                FoamFileSNumber
            )
            " + (mUseIdentityPk ? DalFactory.OutputInsertedValue("ID") : string.Empty) + @"
            VALUES
            (
               " + (mUseIdentityPk ? string.Empty : "@id, ") + @"
                @locationID,
                @drawer,
                @tolerance,
                @roiID,
                @masterToolID,
                @foamFilePartNumber,
                @foamFileSNumber
            );
            " + (mUseIdentityPk ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty);

            using(DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                // AddParams always binds @id, even in identity mode, where the query text does not
                // use it.
                AddParams(command, item);

                if(!mUseIdentityPk)
                {
                    command.ExecuteNonQuery();
                }
                else
                {
                    // The first value from ExecuteScalar is taken as the new ID and cast to int.
                    item.ID = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Always copies each item's ID into the bulk table, whatever mUseIdentityPk says;
        /// BulkInsert decides how that column is handled.
        /// </summary>
        public void Add(List<WcfPocket> items)
        {
            using(DataTable dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("Drawer", typeof(int));
                dt.Columns.Add("Tolerance", typeof(int));
                dt.Columns.Add("ROIID", typeof(int));
                dt.Columns.Add("MasterToolID", typeof(int));
                dt.Columns.Add("FoamFilePartNumber", typeof(string));
                dt.Columns.Add("FoamFileSNumber", typeof(int));

                for(int i = 0; i < items.Count; ++i)
                    dt.Rows.Add
                    (
                        items[i].ID,
                        items[i].LocationID,
                        items[i].Drawer,
                        items[i].Tolerance,
                        items[i].ROIID,
                        items[i].MasterToolID,
                        items[i].FoamFilePartNumber,
                        items[i].FoamFileSNumber
                    );

                DalFactory.BulkInsert(mDbConnection, "Pockets", dt);
            }
        }

        public void Update(WcfPocket item)
        {
            const string QUERY_BASE = @"UPDATE Pockets
            SET
                LocationID = @locationID,
                Drawer = @drawer,
                Tolerance = @tolerance,
                ROIID = @roiID,
                MasterToolID = @masterToolID,
                FoamFilePartNumber = @foamFilePartNumber,
                FoamFileSNumber = @foamFileSNumber
            WHERE Pockets.ID = @targetId";

            using(DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                AddParams(command, item);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId",
                    System.Data.SqlDbType.Int, item.ID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by Add and Update, so a new column must be bound here and also named in both
        /// queries.
        /// </summary>
        private void AddParams(DbCommand command, WcfPocket pocket)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@id",
                System.Data.SqlDbType.Int, pocket.ID));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID",
                System.Data.SqlDbType.Int, pocket.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@drawer",
                System.Data.SqlDbType.Int, pocket.Drawer));
            // Tolerance and FoamFileSNumber are nullable, so a missing value is bound as DBNull
            // rather than a number.
            command.Parameters.Add(DalFactory.GetDbParameter("@tolerance",
                System.Data.SqlDbType.Int, pocket.Tolerance.HasValue ? (object)pocket.Tolerance.GetValueOrDefault() : System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@roiID",
                System.Data.SqlDbType.Int, pocket.ROIID));
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID",
                System.Data.SqlDbType.Int, pocket.MasterToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@foamFilePartNumber",
                System.Data.SqlDbType.NVarChar, pocket.FoamFilePartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@foamFileSNumber",
                System.Data.SqlDbType.Int, pocket.FoamFileSNumber.HasValue ? (object)pocket.FoamFileSNumber.GetValueOrDefault() : System.DBNull.Value));
        }

        /// <summary>
        /// Deletes by primary key; an unknown id removes nothing and raises no error.
        /// </summary>
        public void Delete(int id)
        {
            const string QUERY_BASE = @"DELETE FROM Pockets WHERE ID = @targetId";

            using(DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId",
                    System.Data.SqlDbType.Int, id));

                command.ExecuteNonQuery();
            }
        }
    }
}
