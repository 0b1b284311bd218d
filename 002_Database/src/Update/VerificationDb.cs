/*
 * Stores verification records in the Verifications table and moves master tools onto or off a
 * verification, optionally writing event-log entries for those moves. The connection-and-flag
 * constructor turns logging off and lets the caller choose how IDs are assigned. The LogInfo
 * constructor turns logging on, always uses database-generated IDs and keeps the employee and time
 * stamped on each log row. Each record owns a CustomText that is added before it, updated after it
 * and deleted after it. AssignToMasterTools stages the chosen tool ids in a temporary table,
 * rewrites the issue or return verification of master tools, collects logs when MERGE is available
 * and then drops the temporary tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class VerificationDb : IDbUpdaterFull<WcfVerification>, IDbUpdaterBulk<WcfVerification>, IDbDelete<WcfVerification>
    {
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// True for the connection constructor and false for the LogInfo one; only
        /// AssignToMasterTools reads it, to decide whether event logs are written.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// This and mLogTime are set only by the LogInfo constructor and read only when logging is
        /// on, so otherwise they keep their default values.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;
        private readonly bool mUseIdentityPK;

        public VerificationDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mSuppressLogs = true;
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }
        public VerificationDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
            // Logging instances always let the database assign IDs, so Add reads each new key
            // back.
            mUseIdentityPK= true;
        }

        public void Add(WcfVerification verification)
        {
            CustomTextDb customTextDb = new CustomTextDb(mDbConnection, mUseIdentityPK);
            // The custom text is stored first so its Id can be passed as CustomTextID below.
            customTextDb.Add(verification.CustomText);

            using (DbCommand insertCommand = DalFactory.GetDbCommand(@"INSERT INTO Verifications
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                CustomTextID,
                Name,
                Description,
                ImageUpdated,
                SoundUpdated,
                DualUserVerify,
                Options
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty)+ @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @CustomTextID,
                @Name,
                @Description,
                @ImageUpdated,
                @SoundUpdated,
                @DualUserVerify,
                @Options
            );", mDbConnection))
            {
                // CustomTextID is bound here rather than in AddParams because Update never changes
                // it.
                insertCommand.Parameters.Add(DalFactory.GetDbParameter("@CustomTextID", SqlDbType.Int, verification.CustomText.Id));
                AddParams(insertCommand, verification);

                if (!mUseIdentityPK)
                {
                    insertCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, verification.Id));
                    insertCommand.ExecuteNonQuery();
                }
                else
                {
                    // With OUTPUT INSERTED.ID the insert returns the generated key as its single
                    // value, which is copied onto the verification.
                    verification.Id = (int)insertCommand.ExecuteScalar();
                }
            }
        }

        public void Add(List<WcfVerification> verifications)
        {
            using (DataTable dt = new DataTable())
            {
                // These column names and their order set the layout of each row added below.
                // Custom texts are not inserted here, so each CustomText.Id must already be set.
                dt.Columns.Add("ID", typeof(Int32));
                dt.Columns.Add("Name", typeof(string));
                dt.Columns.Add("Description", typeof(string));
                dt.Columns.Add("CustomTextID", typeof(Int32));
                dt.Columns.Add("ImageUpdated", typeof(DateTime));
                dt.Columns.Add("SoundUpdated", typeof(DateTime));
                dt.Columns.Add("DualUserVerify", typeof(bool));
                dt.Columns.Add("Options", typeof(int));

                for (int i = 0; i < verifications.Count; i++)
                {
                    dt.Rows.Add(
                        verifications[i].Id,
                        verifications[i].Name,
                        verifications[i].Description,
                        verifications[i].CustomText.Id,
                        verifications[i].ImageUpdated,
                        verifications[i].SoundUpdated,
                        verifications[i].DualUserVerify,
                        verifications[i].Options
                        );
                }

                DalFactory.BulkInsert(mDbConnection, "Verifications", dt);
            }
        }

        private void AddParams(DbCommand command, WcfVerification verification)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@Name", SqlDbType.NVarChar, verification.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@Description", SqlDbType.NVarChar, verification.Description));
            // The image and sound timestamps are nullable; a missing value is sent as DBNull so
            // the column is stored as NULL.
            command.Parameters.Add(DalFactory.GetDbParameter("@ImageUpdated", SqlDbType.DateTime, verification.ImageUpdated ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@SoundUpdated", SqlDbType.DateTime, verification.SoundUpdated ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@DualUserVerify", SqlDbType.Bit, verification.DualUserVerify));
            command.Parameters.Add(DalFactory.GetDbParameter("@Options", SqlDbType.Int, verification.Options));
        }

        public void Update(WcfVerification verification)
        {
            // Every column except ID and CustomTextID is overwritten from the verification, and
            // the custom text is then saved on its own through CustomTextDb.
            using (DbCommand updateCommand = DalFactory.GetDbCommand(@"UPDATE Verifications
            SET
                Name = @Name,
                Description = @Description,
                ImageUpdated = @ImageUpdated,
                SoundUpdated = @SoundUpdated,
                DualUserVerify = @DualUserVerify,
                Options = @Options
            WHERE ID = @targetId", mDbConnection))
            {
                updateCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, verification.Id));
                AddParams(updateCommand, verification);

                updateCommand.ExecuteNonQuery();
            }

            CustomTextDb customTextDb = new CustomTextDb(mDbConnection, mUseIdentityPK);
            customTextDb.Update(verification.CustomText);
        }

        public void Delete(WcfVerification verification)
        {
            // When only an ID is supplied, the stored verification is loaded to find its custom
            // text. If none exists, CustomText stays null and the text delete is skipped.
            if (verification.CustomText == null)
            {
                WcfVerification wcfVerification = new Getters.WcfVerificationGetter(mDbConnection).GetByPrimaryKey(verification.Id);
                verification.CustomText = wcfVerification?.CustomText;
            }

            // The verification row, which holds CustomTextID, is deleted before the text it points
            // to.
            using (DbCommand deleteCommand = DalFactory.GetDbCommand("DELETE FROM Verifications WHERE ID = @targetId", mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, verification.Id));
                deleteCommand.ExecuteNonQuery();
            }

            if (verification.CustomText != null)
            {
                CustomTextDb customTextDb = new CustomTextDb(mDbConnection, mUseIdentityPK);
                customTextDb.Delete(verification.CustomText);
            }
        }

        /// <summary>
        /// Makes the given master tools use this verification for issue (forIssue true) or return
        /// (false), and clears it from every other master tool that had it in that slot. It returns
        /// one event per changed tool when logging is on and MERGE is supported, and an empty list
        /// otherwise. It throws NotSupportedException when logging is on without MERGE. An empty id
        /// array clears the verification from every tool that used it.
        /// </summary>
        public List<WcfEventLog> AssignToMasterTools(WcfVerification verification, int[] masterToolIds, bool forIssue)
        {
            // Putting master tool ids into table for reuse
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("MasterToolId", typeof(Int32));

                for (int i = 0; i < masterToolIds.Length; i++)
                {
                    dt.Rows.Add(masterToolIds[i]);
                }

                // TempMasterToolIds holds the target tool ids. TempLog receives, for each changed
                // tool, its id and the verification id before and after the change, which the log
                // query later turns into text.
                using (DbCommand createTableCommand = DalFactory.GetDbCommand(
                    DalFactory.CREATE_TEMP_TABLE + @"TempMasterToolIds
                (
                    MasterToolId   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    MasterToolId        int,
                    VerificationIdWas   int,
                    VerificationIdIs    int
                );", mDbConnection))
                {
                    createTableCommand.ExecuteNonQuery();
                }

                // The bulk copy needs the table created by the command above, so this order must
                // be kept.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempMasterToolIds", dt);
            }

            List<WcfEventLog> newEvents;

            // Update master tools
            if (DalFactory.SupportsMerge)
            {
                // Using merge to affect new rows while also finding out what got affected
                int affectedRows;
                // The MERGE only touches tools whose value actually changes: a listed tool is
                // updated when its column is NULL or holds a different id, and an unlisted tool is
                // cleared only when it holds this id. Example: listing tools 3 and 7 for
                // verification 12, where tool 3 already has 12 and tool 9 had 12, sets tool 7 to
                // 12 and tool 9 to NULL and leaves tool 3 alone. OUTPUT then writes (7, old value,
                // 12) and (9, 12, NULL) into TempLog.
                using (DbCommand updateCommand = DalFactory.GetDbCommand(
                    $@"MERGE MasterTools AS mt
                USING
                (SELECT MasterToolId FROM #TempMasterToolIds) AS Source
                    ON (mt.Id = Source.MasterToolId)
                    WHEN MATCHED AND (mt.{(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} IS NULL OR mt.{(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} <> @verificationId) THEN
                        Update SET {(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} = @verificationId
                    WHEN NOT MATCHED BY SOURCE AND mt.{(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} = @verificationId THEN 
                        Update SET {(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} = NULL
  
                    OUTPUT
                    COALESCE (INSERTED.Id, DELETED.Id) MasterToolId,
                    DELETED.{(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} VerificationIdWas,
                    INSERTED.{(forIssue
                            ? "IssueVerify"
                            : "ReturnVerify")} VerificationIdIs
                    INTO #TempLog;", mDbConnection))
                {
                    updateCommand.Parameters.Add(DalFactory.GetDbParameter("@verificationId", SqlDbType.Int, verification.Id));

                    // The affected-row count is used only to size the event list.
                    affectedRows = updateCommand.ExecuteNonQuery();
                }

                if (mSuppressLogs)
                {
                    newEvents = new List<WcfEventLog>(0);
                }
                else
                {
                    // Done affecting tool verifications, create a log for each affected tool
                    newEvents = new List<WcfEventLog>(affectedRows);

                    // One EventLog row is inserted per TempLog row, with the tool id as DataIdIs
                    // and Data built as old name, change symbol, new name. A missing verification
                    // on either side, such as NULL after clearing, shows as the empty symbol. For
                    // tool 9 above, Data is the name of verification 12, then the change symbol,
                    // then the empty symbol. OUTPUT INSERTED.* returns the new rows so they can be
                    // read back as events.
                    using (DbCommand getLogCommand = DalFactory.GetDbCommand(@"
INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,ParentSourceId
  ,DataType
  ,DataIdIs
  ,Data
)
OUTPUT
   INSERTED.*
SELECT
   @time
  ,@actionId
  ,@employeeId
  ,@parentSourceId
  ,@dataType
  ,temp.MasterToolId
  ,COALESCE(vWas.Name, @emptySymbol) + @changeSymbol + COALESCE(vIs.Name, @emptySymbol)
FROM #TempLog temp
LEFT JOIN Verifications AS vWas ON temp.VerificationIdWas = vWas.ID
LEFT JOIN Verifications AS vIS ON temp.VerificationIdIs = vIS.ID", mDbConnection))
                    {
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                        // Each entry is filed under the root location with the master-tool data
                        // type, and the action id tells issue changes apart from return changes.
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@actionId", SqlDbType.Int, (int)(forIssue
                            ? LogActions.MasterToolIssueVerifyChanged
                            : LogActions.MasterToolReturnVerifyChanged)));
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.MasterTools));
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
                        getLogCommand.Parameters.Add(DalFactory.GetDbParameter("@emptySymbol", SqlDbType.NVarChar, EventLog.EMPTY_SYMBOL));

                        using (DbDataReader logs = getLogCommand.ExecuteReader())
                        {
                            while (logs.Read())
                            {
                                newEvents.Add(EventLogDb.ReadEventLogFromSqlDataReader(logs));
                            }
                        }
                    }
                }

            }
            else
            {
                // When we don't have merge statement available
                // We can't get logs, without first doing an operation without logging
                if (!mSuppressLogs) { throw new NotSupportedException("Logging is not supported without MERGE support."); }
                newEvents = new List<WcfEventLog>(0);

                // The first statement sets the column for every listed tool, including those that
                // already have the value, and the second clears it from unlisted tools that held
                // it; no before or after values are captured.
                const string UPDATE_MATCHING_SQL = @"UPDATE MasterTools
                    SET {0} = (SELECT @verificationId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempMasterToolIds
                        WHERE MasterTools.Id = TempMasterToolIds.MasterToolId);

                    UPDATE MasterTools
                    SET {0} = NULL
                        WHERE {0} = @verificationId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempMasterToolIds
                                WHERE MasterTools.Id = TempMasterToolIds.MasterToolId);";

                using (DbCommand updateVerificationsCommand = DalFactory.GetDbCommand(
                    string.Format(UPDATE_MATCHING_SQL,
                        forIssue
                            ? "IssueVerify"
                            : "ReturnVerify"), mDbConnection))
                {
                    updateVerificationsCommand.Parameters.Add(DalFactory.GetDbParameter("@verificationId", SqlDbType.Int, verification.Id));
                    updateVerificationsCommand.ExecuteNonQuery();
                }
            }

            // Drop temporary tables
            using (DbCommand dropTempTablesCommand = DalFactory.GetDbCommand(
                @"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempMasterToolIds;", mDbConnection))
            {
                // TempLog is dropped on the non-MERGE path too, where it was created but never
                // filled.
                dropTempTablesCommand.ExecuteNonQuery();
            }

            return newEvents;
        }

        /// <summary>
        /// Renames every other verification that already has this name, giving each a placeholder
        /// made distinct by its own ID, so the name is left only on row id. Example: with id 5 and
        /// name "Torque", row 9 changes from "Torque" to the placeholder followed by 9, while row 5
        /// keeps its name. A null name is sent as DBNull, and under the usual NULL comparison rules
        /// Name = NULL matches no rows.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            using (DbCommand updateCommand = DalFactory.GetDbCommand(
                    @"UPDATE Verifications SET Name = ('VERIFICATIONS_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @id", mDbConnection))
            {
                updateCommand.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                updateCommand.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name ?? (object)DBNull.Value));
                updateCommand.ExecuteNonQuery();
            }
        }
    }
}
