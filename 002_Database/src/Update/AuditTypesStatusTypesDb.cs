/*
 * Maintains the many-to-many pairing of audit types and status types in the AuditTypes_StatusTypes
 * table: it inserts one pair or many, reads pairs back, and replaces the whole set of partners for
 * one audit type or one status type. Each replace method first stages the requested ids in a
 * temporary table. Where MERGE is supported, it then runs a MERGE that records every insert or
 * delete in a second temporary log table. Otherwise it runs an INSERT ... NOT EXISTS followed by a
 * DELETE ... NOT EXISTS. With logging enabled, the log rows become EventLog rows, which are read
 * back and returned; both temp tables then live on the shared connection until the final DROP.
 */
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// The constructor picks the mode: a bare connection gives a logging-suppressed instance, while
    /// ChangeLogging.LogInfo gives one whose replace methods write EventLog entries.
    /// </summary>
    public class AuditTypesStatusTypesDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        /// <summary>
        /// Every command runs on this connection; this class neither opens nor disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True only for the bare-connection constructor. In the MERGE path it skips event logging.
        /// It also decides whether the non-MERGE path may run at all.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Written as EmployeeId on each EventLog row; -1 when constructed without log information.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;

        public AuditTypesStatusTypesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Takes the connection, employee id and log time from the supplied log information and
        /// enables logging.
        /// </summary>
        public AuditTypesStatusTypesDb(ChangeLogging.LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Inserts a single pair, with Id1 taken as the audit type id and Id2 as the status type
        /// id.
        /// </summary>
        public void Add(WcfIdRelation auditTypeStatusType)
        {
            using(var command = DalFactory.GetDbCommand(
                @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
            VALUES (@auditTypeID, @statusTypeID)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeStatusType.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, auditTypeStatusType.Id2));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Builds an in-memory table whose column names match AuditTypes_StatusTypes so BulkInsert
        /// can copy every pair in one operation; an empty list passes an empty table.
        /// </summary>
        public void Add(List<WcfIdRelation> auditTypeStatusTypes)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("AuditTypeID", typeof(int));
                dataTable.Columns.Add("StatusTypeID", typeof(int));

                for (int i = 0; i < auditTypeStatusTypes.Count; ++i)
                {
                    dataTable.Rows.Add(auditTypeStatusTypes[i].Id1, auditTypeStatusTypes[i].Id2);
                }

                DalFactory.BulkInsert(mDbConnection, "AuditTypes_StatusTypes", dataTable);
            }
        }

        /// <returns>Event logs of the event logs added by this function.</returns>
        public List<WcfEventLog> UpdateAuditTypesForStatusType(int statusTypeId, int[] auditTypeIds)
        {
            /*
             * Add the new AuditTypes to temporary table and create temporary logging table.
             */
            using (var dataTable = new DataTable())
            {
                // The staging table has one column because the status type id is the same for
                // every row and is supplied as a parameter later.
                dataTable.Columns.Add("AuditTypeID", typeof(int));

                for (int i = 0; i < auditTypeIds.Length; ++i)
                {
                    dataTable.Rows.Add(auditTypeIds[i]);
                }

                // Creates the staging table and the log table in one batch. TempLog.Change
                // receives MERGE's $action text, such as 'INSERT' or 'DELETE'.
                using (var command = DalFactory.GetDbCommand(
                        DalFactory.CREATE_TEMP_TABLE + @"TempAuditTypes
                (
                    AuditTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change       nvarchar(10),
                    AuditTypeID  int
                );", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                // The TEMP_TABLE_PREFIX must match the name the CREATE used so the rows land in
                // the temp table just created.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes", dataTable);
            }

            // In logging-suppressed mode, requested ids with no matching AuditTypes row are
            // removed from staging before the mapping is changed. Example: staged {1, 2, 99} with
            // no audit type 99 leaves {1, 2}.
            if (mSuppressLogs)
            {
                using (var command = DalFactory.GetDbCommand(@"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes WHERE AuditTypeID IN
                (SELECT temp.AuditTypeID FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes AS temp
                    LEFT JOIN AuditTypes ON temp.AuditTypeID = AuditTypes.ID WHERE AuditTypes.ID IS NULL)", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }
                
            /*
             * Update the mapping while also populating the temporary logging table
             */
            List<WcfEventLog> eventLogs;
            // Only the MERGE path can fill TempLog, so only it can produce event logs.
            if (DalFactory.SupportsMerge)
            {
                int affectedRows;

                // A pair the request names but the table lacks is inserted. A pair for this status
                // type that the request omits is deleted, and matching pairs are left alone.
                // Example: stored {1, 2} and requested {2, 3} inserts 3, deletes 1, and logs two
                // rows. The extra StatusTypeID test on NOT MATCHED BY SOURCE keeps other status
                // types' pairs from being deleted.
                using (var command = DalFactory.GetDbCommand(@"
                MERGE AuditTypes_StatusTypes AS atst
                USING
                (SELECT AuditTypeID FROM #TempAuditTypes) AS Source
                    ON (atst.AuditTypeID = Source.AuditTypeID AND atst.StatusTypeID = @statusTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, StatusTypeID)
                    VALUES (Source.AuditTypeID, @statusTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atst.StatusTypeID = @statusTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.AuditTypeID, DELETED.AuditTypeID) AuditTypeID
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));

                    // The count of rows the MERGE changed is kept only as the initial capacity of
                    // the returned list.
                    affectedRows = command.ExecuteNonQuery();
                }

                /*
                 * Get inserted log event logs.
                 */
                if (!mSuppressLogs)
                {
                    // Every log entry from this call carries the same status type display name as
                    // its Data.
                    string statusTypeName = (new WcfStatusTypeGetter(mDbConnection, null, null)).GetByPrimaryKey(statusTypeId).DisplayName;

                    eventLogs = new List<WcfEventLog>(affectedRows);

                    // Writes one EventLog row per TempLog row, with DataIdIs holding the changed
                    // audit type id. A 'INSERT' change maps to the add action id and anything else
                    // to the delete action id. OUTPUT INSERTED.* returns the stored rows so they
                    // can be read here without a second query.
                    using (var command = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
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
                        @statusTypeName
                    FROM #TempLog temp", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@statusTypeName", SqlDbType.NVarChar, statusTypeName));
                        AddLoggingParameters(command);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                eventLogs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }

                            reader.Close();
                        }
                    }
                }
                else
                {
                    eventLogs = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // The non-MERGE path records nothing in TempLog, so a logging instance refuses it
                // with NotSupportedException.
                if (!mSuppressLogs)
                {
                    throw new NotSupportedException();
                }

                eventLogs = new List<WcfEventLog>(0);

                // The first statement adds the requested pairs that are missing. The second
                // removes this status type's pairs that are absent from staging. Together they
                // give the same final table as the MERGE, but record no log.
                using (var command = DalFactory.GetDbCommand(
                    @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
                        SELECT AuditTypeID, @statusTypeID FROM TempAuditTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_StatusTypes
                            WHERE AuditTypes_StatusTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                AND AuditTypes_StatusTypes.StatusTypeID = @statusTypeID);

                    DELETE FROM AuditTypes_StatusTypes
                        WHERE StatusTypeID = @statusTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempAuditTypes
                                WHERE AuditTypes_StatusTypes.AuditTypeID = TempAuditTypes.AuditTypeID
                                    AND AuditTypes_StatusTypes.StatusTypeID = @statusTypeID);", mDbConnection))

                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));

                    command.ExecuteNonQuery();
                }
            }

            // Both temp tables are dropped on each branch that completes, so a later call on the
            // same connection can create them again.
            using(var command = DalFactory.GetDbCommand(@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes;", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            return eventLogs;
        }

        /// <returns>Event logs of the event logs added by this function.</returns>
        public List<WcfEventLog> UpdateStatusTypesForAuditType(int auditTypeID, int[] statusTypeIds)
        {
            /*
             * Add the new StatusTypes to temporary table and create temporary logging table.
             */
            using (var dataTable = new DataTable())
            {
                // Mirrors UpdateAuditTypesForStatusType with the roles swapped: the audit type is
                // fixed and the status type ids are staged. Unlike that method, no ids are
                // filtered out before the mapping changes.
                dataTable.Columns.Add("StatusTypeID", typeof(int));

                for (int i = 0; i < statusTypeIds.Length; ++i)
                {
                    dataTable.Rows.Add(statusTypeIds[i]);
                }

                // Same two temp tables as the other replace method, except the logged id column is
                // StatusTypeID.
                using (var command = DalFactory.GetDbCommand(
                        DalFactory.CREATE_TEMP_TABLE + @"TempStatusTypes
                (
                    StatusTypeID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change    nvarchar(10),
                    StatusTypeID   int
                );", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempStatusTypes", dataTable);
            }

            /*
             * Update the mapping while also populating the temporary logging table
             */
            List<WcfEventLog> eventLogs;
            if (DalFactory.SupportsMerge)
            {
                int affectedRows;

                // The MERGE keeps only the requested status types for this audit type. The
                // AuditTypeID condition on NOT MATCHED BY SOURCE keeps other audit types' pairs
                // intact.
                using (var command = DalFactory.GetDbCommand(@"MERGE AuditTypes_StatusTypes AS atst
                USING
                (SELECT StatusTypeID FROM #TempStatusTypes) AS Source
                    ON (atst.StatusTypeID = Source.StatusTypeID AND atst.AuditTypeID = @auditTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, StatusTypeID)
                    VALUES (@auditTypeID, Source.StatusTypeID)
                    WHEN NOT MATCHED BY SOURCE AND atst.AuditTypeID = @auditTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.StatusTypeID, DELETED.StatusTypeID) StatusTypeID
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                    affectedRows = command.ExecuteNonQuery();
                }

                /*
                 * Get inserted log event logs.
                 */
                if (!mSuppressLogs)
                {
                    eventLogs = new List<WcfEventLog>(affectedRows);

                    // Data is the status type's name, read from the CustomText column named by the
                    // current UI two-letter language code. Because of the inner joins, a logged
                    // change whose status type lacks a StatusTypes or CustomText row produces no
                    // EventLog entry.
                    using (var command = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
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
                    INNER JOIN StatusTypes st ON st.Id = temp.StatusTypeID
                    INNER JOIN CustomText ct ON st.NameTextID = ct.ID", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                        AddLoggingParameters(command);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                eventLogs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }

                            reader.Close();
                        }
                    }
                }
                else
                {
                    eventLogs = new List<WcfEventLog>(0);
                }
            }
            else
            {
                if (!mSuppressLogs)
                {
                    throw new NotSupportedException();
                }

                eventLogs = new List<WcfEventLog>(0);

                // Same insert-missing then delete-absent pair of statements, keyed on the audit
                // type.
                using (var command = DalFactory.GetDbCommand(
                    @"INSERT INTO AuditTypes_StatusTypes (AuditTypeID, StatusTypeID)
                        SELECT @auditTypeID, StatusTypeID FROM TempStatusTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_StatusTypes
                            WHERE AuditTypes_StatusTypes.StatusTypeID = TempStatusTypes.StatusTypeID
                                AND AuditTypes_StatusTypes.AuditTypeID = @auditTypeID);

                    DELETE FROM AuditTypes_StatusTypes
                        WHERE AuditTypeID = @auditTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempStatusTypes
                                WHERE AuditTypes_StatusTypes.StatusTypeID = TempStatusTypes.StatusTypeID
                                    AND AuditTypes_StatusTypes.AuditTypeID = @auditTypeID);", mDbConnection))

                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                    command.ExecuteNonQuery();
                }
            }

            // Drops the temp tables on both completing branches, as in the other replace method.
            using (var command = DalFactory.GetDbCommand(@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempStatusTypes;", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            return eventLogs;
        }

        /// <summary>
        /// Returns every stored pair, with Id1 as AuditTypeID and Id2 as StatusTypeID; an empty
        /// table yields an empty list.
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using(var command = DalFactory.GetDbCommand(
                @"SELECT AuditTypeID, StatusTypeID FROM AuditTypes_StatusTypes", mDbConnection))
            {
                List<WcfIdRelation> relations = new List<WcfIdRelation>();

                using(var reader = command.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        relations.Add(new WcfIdRelation()
                        {
                            Id1 = Convert.ToInt32(reader[0]),
                            Id2 = Convert.ToInt32(reader[1])
                        });
                    }
                }

                return relations;
            }
        }

        /// <summary>
        /// Returns the status type ids paired with one audit type, or an empty list when there are
        /// none.
        /// </summary>
        public List<int> GetStatusTypesForAuditType(int auditTypeID)
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT StatusTypeID FROM AuditTypes_StatusTypes WHERE AuditTypeID = @auditTypeID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                List<int> relations = new List<int>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        relations.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return relations;
            }
        }

        /// <summary>
        /// Returns the audit type ids paired with one status type, or an empty list when there are
        /// none.
        /// </summary>
        public List<int> GetAuditTypesForStatusType(int statusTypeId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT AuditTypeID FROM AuditTypes_StatusTypes WHERE StatusTypeID = @statusTypeID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@statusTypeID", SqlDbType.Int, statusTypeId));

                List<int> relations = new List<int>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        relations.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return relations;
            }
        }

        #region Private

        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, mResponsibleEmployeeId));
            // These two action ids are what the CASE on TempLog.Change chooses between.
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, 38921));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, 38922));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int,
                    (int)EventLogDataTypes.StatusTypes));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
            // Each log entry is attached to EventLog.ROOT_LOCATION_ID as its parent source.
            command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
        }
        #endregion
    }
}
