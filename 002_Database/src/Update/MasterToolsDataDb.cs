/*
 * Stores one SignatureConstants string per master tool in MasterToolsData, keyed by MasterToolID.
 * It inserts singly or in bulk, updates and deletes over a connection given at construction. The
 * single-row Add and Update both bind @masterToolID and @signatureConstants through AddParams.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class MasterToolsDataDb : ToolControlSystem.Interfaces.IDbUpdaterFull<WcfMasterToolData>, ToolControlSystem.Interfaces.IDbUpdater<WcfMasterToolData>, ToolControlSystem.Interfaces.IDbUpdaterBulk<WcfMasterToolData>, ToolControlSystem.Interfaces.IDbDeleteById
    {
        private readonly DbConnection mDbConnection;

        public MasterToolsDataDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfMasterToolData item)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO MasterToolsData
            (
                MasterToolID,
                SignatureConstants
            )
            VALUES
            (
                @masterToolID,
                @signatureConstants
            )", mDbConnection))
            {
                AddParams(command, item);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows are added positionally, so each object array must list MasterToolID then
        /// SignatureConstants to match the column order. An empty list still calls BulkInsert with
        /// zero rows.
        /// </summary>
        public void Add(List<WcfMasterToolData> items)
        {
            using (var toolsToAdd = new DataTable())
            {
                toolsToAdd.Columns.Add("MasterToolID", typeof(int));
                toolsToAdd.Columns.Add("SignatureConstants", typeof(string));
                
                for (int i = 0; i < items.Count; i++)
                {
                    toolsToAdd.Rows.Add(new object[] { items[i].MasterToolId, items[i].SignatureConstants });
                }

                DalFactory.BulkInsert(mDbConnection, "MasterToolsData", toolsToAdd);
            }
        }

        /// <summary>
        /// Matches on MasterToolID, not a separate key; when no row exists for that id nothing is
        /// updated and no row is created.
        /// </summary>
        public void Update(WcfMasterToolData item)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE MasterToolsData
            SET
                SignatureConstants = @signatureConstants
            WHERE MasterToolID = @masterToolID", mDbConnection))
            {
                AddParams(command, item);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The id is a master tool id, so every MasterToolsData row for that tool is removed.
        /// </summary>
        public void Delete(int id)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterToolsData WHERE MasterToolID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", System.Data.SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Binds both values as given, with none of the ?? DBNull.Value mapping used in the other
        /// writers.
        /// </summary>
        private void AddParams(DbCommand command, WcfMasterToolData item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", System.Data.SqlDbType.Int, item.MasterToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@signatureConstants", System.Data.SqlDbType.NVarChar, item.SignatureConstants));
        }
    }
}
