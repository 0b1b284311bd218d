/*
 * Stores, reads and deletes file transfer requests in the FileTransferRequests table, using the
 * one DbConnection given at construction. Add builds a parameterized INSERT and fills it through
 * AddParameters. Every read method turns rows into requests through ExtractFromDataReader, which
 * sets SerialNumber from the caller's argument rather than from the row. GetTopPriority returns
 * one row chosen by ordering, GetIfExists matches on Type and TypeIndex, and Delete removes a row
 * by ID. Each command and reader is disposed before its method returns, but the connection itself
 * is never opened, closed or disposed here.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class FileTransferRequestDb : IDbUpdater<WcfFileTransferRequest>
    {
        #region [-- Private Members --]

        /// <summary>
        /// The <see cref="DbConnection"/> that will be used while accessing the database.
        /// </summary>
        private readonly DbConnection mDbConnection;

        #endregion

        #region [-- Constructor --]

        /// <summary>
        /// Instantiates a new instance of <see cref="FileTransferRequestDb"/>.
        /// </summary>
        /// <param name="dbConnection">The <see cref="DbConnection"/> that will be used while accessing the database.</param>
        public FileTransferRequestDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        #endregion

        #region [-- Public Methods -]

        /// <summary>
        /// The ID column is not part of the INSERT and no value is read back, so request.ID keeps
        /// whatever value it had before the call.
        /// </summary>
        public void Add(WcfFileTransferRequest request)
        {
            using(DbCommand command = DalFactory.GetDbCommand(
           @"INSERT INTO FileTransferRequests
            (
                Type,
                TypeIndex,
                DownloadFromService,
                FileName,
                StartTime,
                EndTime,
                TimeStampTicks
            )
            VALUES
            (
                @type,
                @typeIndex,
                @downloadFromService,
                @filename,
                @startTime,
                @endTime,
                @timeStampTicks
            )", mDbConnection))
            {
                // Parameters must be attached before ExecuteNonQuery, because the SQL refers to
                // every one of the seven names.
                AddParameters(command, request);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The Type enum is stored as its int value and the bool as 1 or 0 in an Int column. A null
        /// FileName, StartTime or EndTime becomes DBNull, so the column stores NULL; for example,
        /// DownloadFromService true with no EndTime writes 1 and NULL.
        /// </summary>
        private void AddParameters(DbCommand command, WcfFileTransferRequest request)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, (int) request.Type));
            command.Parameters.Add(DalFactory.GetDbParameter("@typeIndex", SqlDbType.Int, request.TypeIndex));
            command.Parameters.Add(DalFactory.GetDbParameter("@downloadFromService", SqlDbType.Int, request.DownloadFromService ? 1 : 0));
            command.Parameters.Add(DalFactory.GetDbParameter("@filename", SqlDbType.NVarChar, request.FileName ?? (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime ?? (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime ?? (object)System.DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeStampTicks", SqlDbType.BigInt, request.TimeStampTicks));
        }

        /// <summary>
        /// deviceSerialNumber does not filter the query, so every row in the table is returned and
        /// each one is tagged with that serial number. An empty table gives an empty list, not
        /// null.
        /// </summary>
        public List<WcfFileTransferRequest> GetListOfAll(string deviceSerialNumber)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
            @"SELECT * FROM FileTransferRequests", mDbConnection))
            {
                var toReturn = new List<WcfFileTransferRequest>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(reader, deviceSerialNumber));
                    }
                    // Returning inside both using blocks still disposes the reader first and then
                    // the command.
                    return toReturn;
                }
            }
        }

        /// <summary>
        /// Gets the first transfer request in the queue of known requests that we should process first
        /// </summary>
        /// <param name="deviceSerialNumber"></param>
        /// <returns></returns>
        public WcfFileTransferRequest GetTopPriority(string deviceSerialNumber)
        {
            // Rows are sorted with the lowest Type value first and, within a Type, the highest
            // TypeIndex first; only one row is kept. For example, from (1,3), (1,7) and (2,9) the
            // result is (1,7).
            using (DbCommand command = DalFactory.GetDbCommand(
                DalFactory.SelectTop(
                    @"* FROM FileTransferRequests ORDER BY Type ASC, TypeIndex DESC", "1") + ";", mDbConnection))
            {
                using(DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return ExtractFromDataReader(reader, deviceSerialNumber);
                    }
                    else
                    {
                        // An empty table gives null instead of an exception.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// With no ORDER BY, if several rows share Type and TypeIndex, the first row the reader
        /// yields is returned and the others are ignored.
        /// </summary>
        public WcfFileTransferRequest GetIfExists(FileTypes type, int typeIndex, string deviceSerialNumber)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT * FROM FileTransferRequests WHERE Type = @type AND TypeIndex = @typeIndex", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@type", SqlDbType.Int, (int) type));
                command.Parameters.Add(DalFactory.GetDbParameter("@typeIndex", SqlDbType.Int, typeIndex));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return ExtractFromDataReader(reader, deviceSerialNumber);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// The affected-row count is discarded, so an ID that matches no row passes silently.
        /// </summary>
        public void Delete(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"DELETE FROM FileTransferRequests WHERE ID = @targetID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetID", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        #endregion


        #region [-- Private Methods -]

        /// <summary>
        /// DownloadFromService is true for any non-zero value, and a NULL TimeStampTicks becomes 0.
        /// NULL FileName, StartTime and EndTime come back as null, which reverses AddParameters.
        /// ID, Type and TypeIndex are not checked for NULL, so a NULL in any of them makes
        /// Convert.ToInt32 throw InvalidCastException.
        /// </summary>
        private static WcfFileTransferRequest ExtractFromDataReader(DbDataReader dr, string deviceSerialNumber)
        {
            var toReturn = new WcfFileTransferRequest
            {
                ID = System.Convert.ToInt32(dr["ID"]),
                Type = (FileTypes)System.Convert.ToInt32(dr["Type"]),
                TypeIndex = System.Convert.ToInt32(dr["TypeIndex"]),
                DownloadFromService = System.Convert.ToInt32(dr["DownloadFromService"]) != 0,
                FileName = System.Convert.IsDBNull(dr["FileName"]) ? null : System.Convert.ToString(dr["FileName"]),
                StartTime = System.Convert.IsDBNull(dr["StartTime"]) ? (System.DateTime?)null : System.Convert.ToDateTime(dr["StartTime"]),
                EndTime = System.Convert.IsDBNull(dr["EndTime"]) ? (System.DateTime?)null : System.Convert.ToDateTime(dr["EndTime"]),
                TimeStampTicks = System.Convert.IsDBNull(dr["TimeStampTicks"]) ? 0 : System.Convert.ToInt64(dr["TimeStampTicks"]),
                SerialNumber = deviceSerialNumber
            };
            return toReturn;
        }

        #endregion
    }
}
