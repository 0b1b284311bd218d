/*
 * Maintains the many-to-many link table between audit types and maintenance types and reads it
 * back. An instance built from a bare connection has event logging switched off. An instance built
 * from LogInfo takes its connection, employee and timestamp from it and writes those into EventLog
 * rows. The two Update methods make a given id array the complete link set for one side: they
 * stage the ids in a temp table, reconcile with MERGE where the provider supports it or with an
 * INSERT/DELETE pair otherwise, turn the MERGE change record into EventLog rows when logging is
 * on, and drop the temp tables before returning. Add and the getters each run single statements on
 * the same connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Getters;

namespace Database.Update
{
    public class AuditTypesMaintenanceTypesDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        /// <summary>
        /// Connection shared by every command of this class; nothing here opens or closes it, so
        /// callers must hand it over ready for use and keep it alive for the instance's lifetime.
        /// </summary>
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// True only for the connection-only constructor; the Update methods then return empty
        /// lists and write nothing to EventLog, and without MERGE support only this mode is
        /// accepted.
        /// </summary>
        private readonly bool mSuppressLogs;

        /// <summary>
        /// Written as the EmployeeId of each EventLog row; the -1 set by the connection-only
        /// constructor is never read, because logging is off for such instances.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Stays default(DateTime) in the connection-only constructor; it is read only by
        /// AddLoggingParameters, which runs just on the logging path.
        /// </summary>
        private readonly DateTime mLogTime;
        
        public AuditTypesMaintenanceTypesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Copies connection, employee and time out of logInformation, so every log row written by
        /// this instance carries the same timestamp, however many calls it serves.
        /// </summary>
        public AuditTypesMaintenanceTypesDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Id1 goes into AuditTypeID and Id2 into MaintenanceTypeID, the same mapping GetListOfAll
        /// uses when it reads rows back.
        /// </summary>
        public void Add(WcfIdRelation auditTypeMaintenanceType)
        {
            using (var tmpCommand = DalFactory.GetDbCommand(@"INSERT INTO AuditTypes_MaintenanceTypes (AuditTypeID, MaintenanceTypeID)
            VALUES (@auditTypeID, @maintenanceTypeID)", mDbConnection))
            {
                tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeMaintenanceType.Id1));
                tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeID", SqlDbType.Int, auditTypeMaintenanceType.Id2));
                tmpCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names match the link table, one row per relation
        /// in list order, and sends them in one bulk operation instead of one INSERT per item.
        /// </summary>
        public void Add(List<WcfIdRelation> auditTypeMaintenanceTypes)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("AuditTypeID", typeof(int));
                dataTable.Columns.Add("MaintenanceTypeID", typeof(int));

                for (int i = 0; i < auditTypeMaintenanceTypes.Count; i++ )
                {
                    dataTable.Rows.Add(auditTypeMaintenanceTypes[i].Id1, auditTypeMaintenanceTypes[i].Id2);
                }
                DalFactory.BulkInsert(mDbConnection, "AuditTypes_MaintenanceTypes",dataTable);
            }
        }

        /// <summary>
        /// Makes auditTypeIds the complete set of audit types linked to maintenanceTypeId. Example:
        /// maintenance type 5 is linked to audit types 1 and 2 and the input is {2, 3}, so (3,5) is
        /// inserted, (1,5) deleted and (2,5) left alone; with logging on, two EventLog entries come
        /// back. An empty array removes every link of that maintenance type.
        /// </summary>
        public List<WcfEventLog> UpdateAuditTypesForMaintenanceType(int maintenanceTypeId, int[] auditTypeIds)
        {
            List<WcfEventLog> wcfEventLogList;

            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("AuditTypeID", typeof(int));

                for (int i = 0; i < auditTypeIds.Length; i++)
                {
                    dataTable.Rows.Add(auditTypeIds[i]);
                }

                // TempAuditTypes holds the wanted ids; TempLog receives one row per insert or
                // delete made by the MERGE, so the changes can be logged by a second statement.
                using (var tmpCommand = DalFactory.GetDbCommand(
                    DalFactory.CREATE_TEMP_TABLE + @"TempAuditTypes
                (
                    AuditTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change       nvarchar(10),
                    AuditTypeID  int
                );",
                    mDbConnection))
                {
                    tmpCommand.ExecuteNonQuery();
                }

                // Loading the staging table in bulk lets the reconciliation below run as set-based
                // SQL however many ids were passed.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes", dataTable);
            }

            // REMOVE AUDIT TYPES THAT DON'T EXIST ANYMORE, on the logged and the unlogged path, so
            // an unknown id never reaches the link table.
            using (var tmpCommand = DalFactory.GetDbCommand(@"
            DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes WHERE AuditTypeID IN
            (SELECT temp.AuditTypeID FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes AS temp
                LEFT JOIN AuditTypes ON temp.AuditTypeID = AuditTypes.ID WHERE AuditTypes.ID IS NULL)",
                mDbConnection))
            {
                tmpCommand.ExecuteNonQuery();
            }

            if (DalFactory.SupportsMerge)
            {
                // Links of other maintenance types are also unmatched by source, so the extra
                // condition on the delete branch is what keeps them; without it the MERGE would
                // wipe every other maintenance type's links. OUTPUT stores $action ('INSERT' or
                // 'DELETE') and whichever of INSERTED or DELETED holds the audit type id into
                // TempLog.
                using (var tmpCommand = DalFactory.GetDbCommand(
                    @"
                MERGE AuditTypes_MaintenanceTypes AS atmt
                USING
                (SELECT AuditTypeID FROM #TempAuditTypes) AS Source
                    ON (atmt.AuditTypeID = Source.AuditTypeID AND atmt.MaintenanceTypeID = @maintenanceTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, MaintenanceTypeID)
                    VALUES (Source.AuditTypeID, @maintenanceTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atmt.MaintenanceTypeID = @maintenanceTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.AuditTypeID, DELETED.AuditTypeID) AuditTypeID
                    INTO #TempLog;
            ",
                    mDbConnection))
                {
                    tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeID", SqlDbType.Int,
                        maintenanceTypeId));
                    // Count of links inserted plus deleted, used only as the starting capacity of
                    // the returned list.
                    int rowsChanged = tmpCommand.ExecuteNonQuery();

                    if (mSuppressLogs)
                    {
                        wcfEventLogList = new List<WcfEventLog>(0);
                    }
                    else
                    {
                        // Looked up once because every log row of this call names the same
                        // maintenance type; it fills the Data column, while DataIdIs carries each
                        // changed audit type id.
                        var maintenanceTypeName = new WcfMaintenanceTypeGetter(mDbConnection, null, null).GetByPrimaryKey(maintenanceTypeId).DisplayName;

                        wcfEventLogList = new List<WcfEventLog>(rowsChanged);

                        // A single INSERT ... SELECT writes one log row per TempLog entry,
                        // choosing the add or delete action id from the recorded change, and
                        // OUTPUT INSERTED.* streams the stored rows back so they can be returned
                        // as they were written.
                        using (var logCmd = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        ParentSourceID,
                        EmployeeId,
                        DataType,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        @parentSourceId,
                        @responsibleEmployeeId,
                        @dataType,
                        temp.AuditTypeId,
                        @maintenanceTypeName
                    FROM #TempLog temp", mDbConnection))
                        {
                            logCmd.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeName", SqlDbType.NVarChar, maintenanceTypeName));
                            AddLoggingParameters(logCmd);
                            using (var reader = logCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    wcfEventLogList.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Without MERGE there is no per-row change record to log from, so a logging
                // instance throws NotImplementedException here instead of updating the links
                // unlogged.
                if (mSuppressLogs == false)
                {
                    throw new NotImplementedException();
                }

                wcfEventLogList = new List<WcfEventLog>(0);

                // Two statements take the place of the MERGE: first insert the staged ids not yet
                // linked to this maintenance type, then delete this maintenance type's links whose
                // audit type is not staged. Both are scoped by @maintenanceTypeID, so other
                // maintenance types keep their links, and an empty staging table deletes all links
                // of this one.
                using (var tmpCommand =
                    DalFactory.GetDbCommand(
                        @"INSERT INTO AuditTypes_MaintenanceTypes (AuditTypeID, MaintenanceTypeID)
                        SELECT AuditTypeID, @maintenanceTypeID FROM TempAuditTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_MaintenanceTypes
                            WHERE AuditTypes_MaintenanceTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                AND AuditTypes_MaintenanceTypes.MaintenanceTypeID = @maintenanceTypeID);

                    DELETE FROM AuditTypes_MaintenanceTypes
                        WHERE MaintenanceTypeID = @maintenanceTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempAuditTypes
                                WHERE AuditTypes_MaintenanceTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                    AND AuditTypes_MaintenanceTypes.MaintenanceTypeID = @maintenanceTypeID);",
                        mDbConnection))
                {
                    tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeID", SqlDbType.Int,
                        maintenanceTypeId));
                    tmpCommand.ExecuteNonQuery();
                }
            }

            // Drop temp tables
            using (var command = DalFactory.GetDbCommand(
                @"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes;",
                mDbConnection))
            {
                // Runs after either path; the temp tables belong to the connection, so dropping
                // them lets a later call on the same connection create them again.
                command.ExecuteNonQuery();
            }
            return wcfEventLogList;
        }

        /// <summary>
        /// Same procedure with the roles swapped: maintenanceTypeIds becomes the complete set of
        /// maintenance types linked to auditTypeID. Example: audit type 7 linked to maintenance
        /// types 4 and 6 with input {6} deletes (7,4) and keeps (7,6); an empty array removes all
        /// of the audit type's links.
        /// </summary>
        public List<WcfEventLog> UpdateMaintenanceTypesForAuditType(int auditTypeID, int[] maintenanceTypeIds)
        {
            List<WcfEventLog> wcfEventLogList;

            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("MaintenanceTypeID", typeof(int));

                for (int i = 0; i < maintenanceTypeIds.Length; i++)
                {
                    dataTable.Rows.Add(maintenanceTypeIds[i]);
                }

                // TempMaintenanceTypes stages the wanted ids and TempLog records each MERGE change
                // for the logging statement.
                using (var tmpCommand = DalFactory.GetDbCommand(
                    DalFactory.CREATE_TEMP_TABLE + @"TempMaintenanceTypes
                (
                    MaintenanceTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change    nvarchar(10),
                    MaintenanceTypeID   int
                );",
                    mDbConnection))
                {
                    tmpCommand.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempMaintenanceTypes", dataTable);
            }

            if (DalFactory.SupportsMerge)
            {
                // The delete branch is restricted to atmt.AuditTypeID = @auditTypeID; every link
                // of other audit types is unmatched by source too and would otherwise be deleted.
                using (var tmpCommand = DalFactory.GetDbCommand(
                    @"MERGE AuditTypes_MaintenanceTypes AS atmt
                USING
                (SELECT MaintenanceTypeID FROM #TempMaintenanceTypes) AS Source
                    ON (atmt.MaintenanceTypeID = Source.MaintenanceTypeID AND atmt.AuditTypeID = @auditTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, MaintenanceTypeID)
                    VALUES (@auditTypeID, Source.MaintenanceTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atmt.AuditTypeID = @auditTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.MaintenanceTypeID, DELETED.MaintenanceTypeID) MaintenanceTypeID
                    INTO #TempLog;",
                    mDbConnection))
                {
                    tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int,
                       auditTypeID));
                    // Inserted plus deleted links; only sizes the returned list.
                    int rowsChanged = tmpCommand.ExecuteNonQuery();

                    if(mSuppressLogs)
                    {
                        wcfEventLogList = new List<WcfEventLog>(0);
                    }
                    else
                    {
                        wcfEventLogList = new List<WcfEventLog>(rowsChanged);

                        // Here DataIdIs is the fixed audit type id and Data is the changed
                        // maintenance type's custom text, taken from the CustomText column named
                        // by the current UI language code. Because of the INNER JOINs, a TempLog
                        // entry whose maintenance type has no MaintenanceTypes or CustomText row
                        // yields no log row, so the returned list can be shorter than the number
                        // of changes.
                        using (var logCmd = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        ParentSourceID,
                        EmployeeId,
                        DataType,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        @parentSourceId,
                        @responsibleEmployeeId,
                        @dataType,
                        @auditTypeID,
                        ct." + LanguageHelpers.GetCurrentUITwoLetterISOLanguageName_Safe() + @"
                    FROM #TempLog temp
                    INNER JOIN MaintenanceTypes mt ON mt.Id = temp.MaintenanceTypeID
                    INNER JOIN CustomText ct ON mt.CustomTextID = ct.ID", mDbConnection))
                        {
                            logCmd.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                            AddLoggingParameters(logCmd);
                            using (var reader = logCmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    wcfEventLogList.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // As in the other Update method, only the unlogged mode works without MERGE.
                if (mSuppressLogs == false)
                {
                    throw new NotImplementedException();
                }

                wcfEventLogList = new List<WcfEventLog>(0);

                // Insert staged maintenance types not yet linked to this audit type, then delete
                // this audit type's links whose maintenance type is not staged; rows of other
                // audit types are never touched.
                using (var tmpCommand =
                    DalFactory.GetDbCommand(
                        @"INSERT INTO AuditTypes_MaintenanceTypes (AuditTypeID, MaintenanceTypeID)
                        SELECT @auditTypeID, MaintenanceTypeID FROM TempMaintenanceTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_MaintenanceTypes
                            WHERE AuditTypes_MaintenanceTypes.MaintenanceTypeID = TempMaintenanceTypes.MaintenanceTypeID
                                AND AuditTypes_MaintenanceTypes.AuditTypeID = @auditTypeID);

                    DELETE FROM AuditTypes_MaintenanceTypes
                        WHERE AuditTypeID = @auditTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempMaintenanceTypes
                                WHERE AuditTypes_MaintenanceTypes.MaintenanceTypeID = TempMaintenanceTypes.MaintenanceTypeID
                                    AND AuditTypes_MaintenanceTypes.AuditTypeID = @auditTypeID);",
                        mDbConnection))
                {
                    tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int,
                        auditTypeID));
                    tmpCommand.ExecuteNonQuery();
                }
            }

            // Drop temp tables
            using (var command = DalFactory.GetDbCommand(
                @"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempMaintenanceTypes;",
                mDbConnection))
            {
                command.ExecuteNonQuery();
            }
            return wcfEventLogList;
        }

        /// <summary>
        /// Reads every link with no filter and no ORDER BY, so the order is whatever the database
        /// returns; Id1 is the audit type and Id2 the maintenance type.
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using (var tmpCommand = DalFactory.GetDbCommand("SELECT AuditTypeID, MaintenanceTypeID FROM AuditTypes_MaintenanceTypes", mDbConnection))
            {
                var stuff = new List<WcfIdRelation>();

                using (var reader = tmpCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        stuff.Add(new WcfIdRelation
                        {
                            Id1 = Convert.ToInt32(reader[0]),
                            Id2 = Convert.ToInt32(reader[1])
                        });
                    }
                }
                return stuff;
            }
        }

        /// <summary>
        /// Returns an empty list both when the audit type has no links and when it does not exist;
        /// nothing here tells the two apart.
        /// </summary>
        public List<int> GetMaintenanceTypesForAuditType(int auditTypeID)
        {
            using (var tmpCommand = DalFactory.GetDbCommand("SELECT MaintenanceTypeID FROM AuditTypes_MaintenanceTypes WHERE AuditTypeID = @auditTypeID", mDbConnection))
            {
                tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID",SqlDbType.Int, auditTypeID));

                var ids = new List<int>();

                using (var reader = tmpCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(Convert.ToInt32(reader[0]));
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// Returns the audit type ids linked to one maintenance type, empty when there are none, in
        /// no guaranteed order.
        /// </summary>
        public List<int> GetAuditTypesForMaintenanceType(int maintenanceTypeId)
        {
            using (var tmpCommand = DalFactory.GetDbCommand("SELECT AuditTypeID FROM AuditTypes_MaintenanceTypes WHERE MaintenanceTypeID = @maintenanceTypeID", mDbConnection))
            {
                tmpCommand.Parameters.Add(DalFactory.GetDbParameter("@maintenanceTypeID", SqlDbType.Int, maintenanceTypeId));

                var ids = new List<int>();

                using (var reader = tmpCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ids.Add(Convert.ToInt32(reader[0]));
                    }
                }
                return ids;
            }
        }

        /// <summary>
        /// Binds the parameters shared by both logging INSERT statements: time and employee from
        /// the LogInfo constructor, fixed action ids chosen per row by the CASE, the
        /// maintenance-types data type, and the root location as parent source. It adds the same
        /// names to both commands, so each statement may use any of them.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, 38923));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, 38924));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.MaintenanceTypes));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
            command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
        }
    }
}
