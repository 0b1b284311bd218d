/*
 * Keeps work order names in the WorkOrderWhiteList table, where each name is matched as a whole
 * string. Single names are inserted or deleted with parameterized commands, and lists are
 * bulk-copied through a one-column DataTable. Lookups return either one stored name or every
 * stored name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;

namespace Database.Update
{
    public class WorkOrderWhiteListDb : IDbUpdater<string>, IDbUpdaterBulk<string>, IDbDelete<string>
    {
        private readonly DbConnection mDbConnection;

        public WorkOrderWhiteListDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(string item)
        {
            using (DbCommand insertCommand = DalFactory.GetDbCommand(@"INSERT INTO WorkOrderWhiteList (Name)
            VALUES (@name);
            ", mDbConnection))
            {
                insertCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, item));
                insertCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The DataTable's only column is Name, so the bulk copy maps each list entry to that
        /// column; an empty list builds an empty table.
        /// </summary>
        public void Add(List<string> itemList)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("Name", typeof(string));

                for (int i = 0; i < itemList.Count; i++)
                {
                    dt.Rows.Add(itemList[i]);
                }

                DalFactory.BulkInsert(mDbConnection, "WorkOrderWhiteList", dt);
            }
        }

        public void Delete(string item)
        {
            // Every row whose Name equals item is removed, so duplicates go together; a name with
            // no match changes nothing.
            using (DbCommand deleteCommand = DalFactory.GetDbCommand("DELETE FROM WorkOrderWhiteList WHERE Name = @targetName", mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@targetName", SqlDbType.NVarChar, item));
                deleteCommand.ExecuteNonQuery();
            }
        }

        public void DeleteAll()
        {
            using (DbCommand deleteCommand = DalFactory.GetDbCommand("DELETE FROM WorkOrderWhiteList", mDbConnection))
            {
                deleteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the name as stored in the first row the reader yields, or null when no row
        /// matches, so callers can test membership with a null check.
        /// </summary>
        public string GetIfExists(string item)
        {
            using (DbCommand existsCommand = DalFactory.GetDbCommand("SELECT Name FROM WorkOrderWhiteList WHERE Name = @targetName", mDbConnection))
            {
                existsCommand.Parameters.Add(DalFactory.GetDbParameter("@targetName", SqlDbType.NVarChar, item));
                using (DbDataReader dbResults = existsCommand.ExecuteReader())
                {
                    if (dbResults.Read())
                    {
                        // Index 0 is the Name column, the only one selected.
                        return Convert.ToString(dbResults[0]);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list on each call; an empty table gives an empty list, never null.
        /// </summary>
        public List<string> GetListOfAll()
        {
            using (DbCommand getListCommand = DalFactory.GetDbCommand("SELECT Name FROM WorkOrderWhiteList", mDbConnection))
            {
                using (DbDataReader dbResults = getListCommand.ExecuteReader())
                {
                    var items = new List<string>();
                    while (dbResults.Read())
                    {
                        items.Add(Convert.ToString(dbResults[0]));
                    }
                    return items;
                }
            }
        }
    }
}
