/*
 * Reads and writes rows of the Sessions table, which are keyed by a location ID together with a
 * session ID. Single inserts use a parameterized command filled by AddParameters. Batches go
 * through a DataTable that is handed to DalFactory.BulkInsert. Both read methods turn each row
 * into a WcfSession with ExtractFromDataReader. Every method runs on the one connection passed to
 * the constructor, which the class keeps but never disposes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class SessionDb
    {
        /// <summary>
        /// Shared by every command this instance creates; the caller owns its lifetime.
        /// </summary>
        private readonly DbConnection mDbConnection;
        public SessionDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfSession item)
        {
            const string query =
@"INSERT INTO Sessions
            (
                LocationID,
                SessionID,
                SerialNumber,
                EndTimeString
            )
            VALUES
            (
                @locationID,
                @sessionID,
                @serialNumber,
                @endTimeString
            )";

            using (DbCommand addCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                AddParameters(addCommand, item);
                addCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The DataTable column names must match the Sessions columns for the bulk insert. An empty
        /// list still calls BulkInsert with no rows, and a null list throws on items.Count.
        /// </summary>
        public void Add(List<WcfSession> items)
        {
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("SessionID", typeof(int));
                dt.Columns.Add("SerialNumber", typeof(string));
                dt.Columns.Add("EndTimeString", typeof(string));
                for (int i = 0; i < items.Count; i++)
                {
                    dt.Rows.Add(items[i].LocationID, items[i].SessionID, items[i].SerialNumber, items[i].EndTimeString);
                }
                DalFactory.BulkInsert(mDbConnection, "Sessions", dt);
            }
        }

        /// <summary>
        /// The parameter names here must match the placeholders in the INSERT text of the
        /// single-item Add.
        /// </summary>
        private void AddParameters(DbCommand command, WcfSession item)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, item.LocationID));
            command.Parameters.Add(DalFactory.GetDbParameter("@sessionID", SqlDbType.Int, item.SessionID));
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, item.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@endTimeString", SqlDbType.Char, item.EndTimeString));
        }

        public List<WcfSession> GetListOfAll()
        {
            const string query = @"SELECT * FROM Sessions";

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            using (DbDataReader dr = command.ExecuteReader())
            {
                List<WcfSession> sessions = new List<WcfSession>();
                while (dr.Read())
                {
                    sessions.Add(ExtractFromDataReader(dr));
                }
                return sessions;
            }
        }

        /// <summary>
        /// Returns the first matching row, or null when no session has this pair of location and
        /// session IDs.
        /// </summary>
        public WcfSession GetFromIndex(int locationID, int sessionID)
        {
            const string query =
@"SELECT * FROM Sessions WHERE LocationID = @locationID AND SessionID = @sessionId";

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@sessionID", SqlDbType.Int, sessionID));
                using (DbDataReader dr = command.ExecuteReader())
                {
                    return dr.Read() ? ExtractFromDataReader(dr) : null;
                }
            }
        }

        /// <summary>
        /// Columns are read by name, so the column order that SELECT * returns does not matter. A
        /// NULL in LocationID or SessionID makes Convert.ToInt32 throw, while a NULL text column
        /// becomes an empty string.
        /// </summary>
        private static WcfSession ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfSession
            {
                LocationID = Convert.ToInt32(dr["LocationID"]),
                SessionID = Convert.ToInt32(dr["SessionID"]),
                SerialNumber = Convert.ToString(dr["SerialNumber"]),
                EndTimeString = Convert.ToString(dr["EndTimeString"])
            };
        }
    }
}
