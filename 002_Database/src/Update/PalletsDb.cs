/*
 * Writes rows to the Pallets table, each linking a location to a pallet pocket and a tool pocket,
 * either one at a time through a parameterised insert or as a batch through a bulk insert, and
 * removes rows that refer to a given pocket. All commands run on the connection passed to the
 * constructor.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class PalletsDb : IDbUpdater<WcfPallet>, IDbUpdaterBulk<WcfPallet>
    {
        #region MEMBERS
        /// <summary>
        /// Supplied by the caller; it is never opened, closed or disposed here.
        /// </summary>
        private DbConnection mDbConnection;
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// DbAdd pallets constructor
        /// </summary>
        /// <param name="dbConnection"></param>
        public PalletsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }
        #endregion

        #region INTERFACE IMPLEMENTATION
        public void Add(WcfPallet item)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO Pallets
            (
                LocationID,
                PalletPocketID,
                ToolPocketID
            )
            VALUES
            (
                @locationID,
                @palletPocketID,
                @toolPocketID
            )", mDbConnection))
            {
                AddParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfPallet> items)
        {
            // Code to perform a bulk insert into the Database. 
            using (var dt = new DataTable())
            {
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("PalletPocketID", typeof(int));
                dt.Columns.Add("ToolPocketID", typeof(int));

                // Rows are added in list order with the same three columns the single insert sets;
                // an empty list passes an empty table to the bulk insert.
                for (int i = 0; i < items.Count; i++)
                {
                    dt.Rows.Add(new object[] { items[i].LocationID, items[i].PalletPocketID, items[i].ToolPocketID });
                }
                DalFactory.BulkInsert(mDbConnection, "Pallets", dt);
            }
        }

        /// <summary>
        /// Parameter names must match the placeholders in the insert text, and each is bound as an
        /// int.
        /// </summary>
        private void AddParameters(DbCommand command, WcfPallet item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, item.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@palletPocketID", SqlDbType.Int, item.PalletPocketID));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolPocketID", SqlDbType.Int, item.ToolPocketID));
        }
        #endregion
        #region UTILITY METHODS
        public void DeleteAnyLinkstoPocket(int pocketId)
        {
            // A pocket can be linked either as the pallet pocket or as the tool pocket, so both
            // columns are checked against the one parameter and every such row is removed.
            using (DbCommand dbCommand = DalFactory.GetDbCommand("DELETE FROM Pallets WHERE PalletPocketID = @pocketID OR ToolPocketID = @pocketID", mDbConnection))
            {
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@pocketID", SqlDbType.Int, pocketId));
                dbCommand.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
