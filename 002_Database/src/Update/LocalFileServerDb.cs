/*
 * Writes local file server rows to the LocalFileServers table and moves configurations from one
 * server to another, each call running its own command on the connection handed in. The
 * constructor chosen sets two things used by the methods: whether the database generates IDs (the
 * LogInfo constructor always makes it so) and whether the swap writes EventLog entries. With
 * logging on, the swap records each changed configuration's location in a temporary table, builds
 * event log rows from it, reads them back and drops the table. Those steps must run in that order
 * on the same connection, because a # temporary table belongs to that session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class LocalFileServerDb :
        IDbUpdaterFull<WcfLocalFileServer>,
        IDbUpdaterBulk<WcfLocalFileServer>,
        IDbDelete<WcfLocalFileServer>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mSuppressLogs;
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;
        private readonly bool mUseIdentityPK;

        /// <summary>
        /// Used without event logging: the employee ID is left at -1 and the log time at its
        /// default, and neither is read while logs are suppressed.
        /// </summary>
        public LocalFileServerDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Turns event logging on and takes the connection, employee and timestamp from the log
        /// info; on this path the single Add always lets the database generate the ID.
        /// </summary>
        public LocalFileServerDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
            mUseIdentityPK = true;
        }

        /// <summary>
        /// With identity keys the ID column is left out and the OUTPUT clause returns the generated
        /// ID as a one-row result, which ExecuteScalar writes back into lfs.Id; otherwise lfs.Id is
        /// inserted as given and nothing is read back.
        /// </summary>
        public void Add(WcfLocalFileServer lfs)
        {
            var queryString =
            $@"INSERT INTO LocalFileServers
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                ServerPath,
                Notes
            )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @serverPath,
                @notes
            )";

            using (DbCommand command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                AddParameters(command, lfs);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, lfs.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    lfs.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Copies each server, including its current Id, into an in-memory table whose columns
        /// match LocalFileServers and passes it to one bulk insert call; unlike the single Add, no
        /// ID is read back.
        /// </summary>
        public void Add(List<WcfLocalFileServer> lfsList)
        {
            using (var dt = new DataTable())
            {
                dt.Columns.Add("ID", typeof(int));
                dt.Columns.Add("ServerPath", typeof(string));
                dt.Columns.Add("Notes", typeof(string));

                for (var i = 0; i < lfsList.Count; i++)
                {
                    dt.Rows.Add(
                        lfsList[i].Id,
                        lfsList[i].ServerPath,
                        lfsList[i].Notes);
                }

                DalFactory.BulkInsert(mDbConnection, "LocalFileServers", dt);
            }
        }

        /// <summary>
        /// Only ServerPath and Notes change; the row is found by lfs.Id, and an ID with no row
        /// updates nothing and raises no error.
        /// </summary>
        public void Update(WcfLocalFileServer lfs)
        {
            const string queryString =
            @"UPDATE LocalFileServers
            SET
                ServerPath = @serverPath,
                Notes = @notes
            WHERE ID = @targetId";

            using (DbCommand command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                AddParameters(command, lfs);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, lfs.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the row with lfs.Id; the other fields of lfs are not used.
        /// </summary>
        public void Delete(WcfLocalFileServer lfs)
        {
            const string queryString = "DELETE FROM LocalFileServers WHERE ID = @targetId";

            using (DbCommand command = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, lfs.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Points every configuration that uses oldLocalFileServerId at newLocalFileServerId, or at
        /// NULL when that is null, and returns the event log rows written for the change; with logs
        /// suppressed it touches only Configs and returns an empty list.
        /// </summary>
        public List<WcfEventLog> SwapLocalFileServersAllConfigurations(int oldLocalFileServerId, int? newLocalFileServerId)
        {
            if (!mSuppressLogs)
            {
                // The temporary table has to exist before the UPDATE below, whose OUTPUT clause
                // writes into it.
                string createTempLogTable = DalFactory.CREATE_TEMP_TABLE + "TempLog ( LocationID  int);";
                using (DbCommand createCommand = DalFactory.GetDbCommand(createTempLogTable, mDbConnection))
                {
                    createCommand.ExecuteNonQuery();
                }
            }

            int logCount;

            // OUTPUT DELETED.LocationID stores one row per changed configuration, so a location
            // with three configurations on the old server appears three times and later gets three
            // log entries.
            var queryString = $@"UPDATE Configs SET LocalFileServerId = @newLFSId
                {(!mSuppressLogs ? @"
                OUTPUT DELETED.LocationID LocationID INTO #TempLog
                " : string.Empty)}
                WHERE Configs.LocalFileServerId = @oldLFSId";
            using (DbCommand updateLocalFileServerCommand = DalFactory.GetDbCommand(queryString, mDbConnection))
            {
                updateLocalFileServerCommand.Parameters.Add(DalFactory.GetDbParameter("@oldLFSId", SqlDbType.Int, oldLocalFileServerId));
                updateLocalFileServerCommand.Parameters.Add(DalFactory.GetDbParameter("@newLFSId", SqlDbType.Int, newLocalFileServerId.HasValue ? newLocalFileServerId.Value : (object)System.DBNull.Value));

                // Rows affected by the update, used only as the starting capacity of the result
                // list.
                logCount = updateLocalFileServerCommand.ExecuteNonQuery();
            }

            List<WcfEventLog> logEntries;
            if (!mSuppressLogs)
            {
                logEntries = new List<WcfEventLog>(logCount);
                // Each temp row becomes one EventLog row, and the INNER JOIN drops locations no
                // longer present, so fewer entries than logCount can come back. ParentSourceId is
                // the location itself for the non-moveable types matched by the filter, otherwise
                // its direct parent from the closure table at depth 1. Data joins the old and new
                // server paths with the change symbol; on a swap to null the new path is missing,
                // so COALESCE puts the empty symbol after the change symbol instead.
                string eventLogQuery = @"INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,LocationSourceId
  ,ParentSourceId
  ,DataType
  ,DataIdWas
  ,DataIdIs
  ,Data
)
OUTPUT
  INSERTED.*
SELECT
   @time
  ,@logActionId
  ,@employeeId
  ,loc.Id
  ,CASE
     WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN loc.Id
     ELSE tree.Ancestor
     END
  ,@dataType
  ,@oldLFSId
  ,@newLFSId
  ,ServersWas.ServerPath + @changeSymbol + COALESCE(ServersIs.ServerPath, @emptySymbol)
FROM #TempLog temp
INNER JOIN Locations loc ON loc.Id = temp.LocationID
LEFT JOIN LocalFileServers ServersWas ON ServersWas.Id = @oldLFSId
LEFT JOIN LocalFileServers ServersIs ON ServersIs.Id = @newLFSId
LEFT JOIN LocationsClosure tree ON tree.Descendant = loc.Id AND tree.Depth = 1";

                using (DbCommand eventCommand = DalFactory.GetDbCommand(eventLogQuery, mDbConnection))
                {
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@logActionId", SqlDbType.Int, 4119));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, EventLogDataTypes.LocalFileServers));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@oldLFSId", SqlDbType.Int, oldLocalFileServerId));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@newLFSId", SqlDbType.Int, newLocalFileServerId.HasValue ? newLocalFileServerId.Value : (object)System.DBNull.Value));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
                    eventCommand.Parameters.Add(DalFactory.GetDbParameter("@emptySymbol", SqlDbType.NVarChar, EventLog.EMPTY_SYMBOL));

                    // OUTPUT INSERTED.* returns each inserted row as stored, and each is turned
                    // into a WcfEventLog.
                    using (DbDataReader reader = eventCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            logEntries.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                        }
                    }
                }
            }
            else
            {
                logEntries = new List<WcfEventLog>(0);
            }

            if (!mSuppressLogs)
            {
                // Removes the temporary table once the log rows are read, so the next logged swap
                // on this connection can create it again.
                string dropQuery = "DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempLog;";
                using (DbCommand dropCommand = DalFactory.GetDbCommand(dropQuery, mDbConnection))
                {
                    dropCommand.ExecuteNonQuery();
                }
            }

            return logEntries;
        }

        /// <summary>
        /// Missing notes are stored as an empty string rather than NULL, while ServerPath is passed
        /// as is.
        /// </summary>
        private void AddParameters(DbCommand command, WcfLocalFileServer lfs)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@serverPath", SqlDbType.NVarChar, lfs.ServerPath));
            command.Parameters.Add(DalFactory.GetDbParameter("@notes", SqlDbType.NVarChar, lfs.Notes ?? string.Empty));
        }
    }
}
