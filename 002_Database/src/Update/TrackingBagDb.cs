/*
 * Creates TrackingBags rows from column defaults and returns each new ID, and deletes those rows
 * by ID.
 */
using System.Data;
using System.Data.Common;

namespace Database.Update
{
    // ===============================================================================================================
    public class TrackingBagDb
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mIsSqlite;

        // ===============================================================================================================
        public TrackingBagDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            // The engine is read once here, and Add chooses how to return the ID from this cached
            // value.
            mIsSqlite = DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLite;
        }

        // ===============================================================================================================
        public int Add()
        {
            // Exactly one of the two spliced fragments is non-empty. On other engines, an output
            // clause before DEFAULT VALUES returns the new ID. On SQLite, a following select of
            // the last inserted row returns it. Either way, ExecuteScalar reads the ID from the
            // first column of the first row.
            using var cmd = DalFactory.GetDbCommand($@"INSERT INTO TrackingBags
                {(mIsSqlite ? string.Empty : DalFactory.OutputInsertedValue("ID"))}
                DEFAULT VALUES;
                {(mIsSqlite ? DalFactory.SELECT_LAST_INSERTED_ROW : string.Empty)}", mDbConnection);
            return (int)cmd.ExecuteScalar();
        }

        // ===============================================================================================================
        public void Delete(int id)
        {
            using var cmd = DalFactory.GetDbCommand("DELETE FROM TrackingBags WHERE ID = @targetId", mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));

            cmd.ExecuteNonQuery();
        }
    }
}
