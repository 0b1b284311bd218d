/*
 * Writes master tool records and their tags to the MasterTools and Tags tables over one shared
 * DbConnection. Rows go in either one at a time with parameterized SQL or in bulk through
 * DalFactory.BulkInsert. The single-row Add and Update build their SQL text at call time, adding
 * the identity-key handling, the tag statements and the inherited user defined field columns. Both
 * fill their parameters through AddParameters, so every parameter name that SQL uses must be
 * supplied there. Delete, Reactivate and the ID lookups run fixed statements keyed by a master
 * tool or verification id.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.UserDefinedFields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlSystem;

namespace Database.Update
{
    public class MasterToolDb : AbstractUdfDb, ToolControlSystem.Interfaces.IDbUpdaterFull<WcfMasterTool>, ToolControlSystem.Interfaces.IDbUpdater<WcfMasterTool>, ToolControlSystem.Interfaces.IDbUpdaterBulk<WcfMasterTool>, ToolControlSystem.Interfaces.IDbDeleteById
    {
        /// <summary>
        /// Set once at construction. True makes the single-row Add leave ID to the database and
        /// copy the new key back onto the passed object; false inserts the caller's Id. The bulk
        /// Add does not read it and always puts each Id in the ID column.
        /// </summary>
        private readonly bool mUseIdentityPK;

        /// <summary>
        /// The base is given the MasterTool target, and the UserDefinedFields list it exposes
        /// decides the extra columns and parameters appended throughout this class.
        /// </summary>
        public MasterToolDb(DbConnection dbConnection, bool useIdentityPK,
            ToolControlSystem.Interfaces.IUserDefinedFieldCacheProvider udfCache) :
            base(dbConnection, UserDefinedFieldTargets.MasterTool, udfCache)
        {
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Builds two in-memory tables, one row per tool and one tag row per tool with a non-null
        /// Tag. It bulk inserts MasterTools, then Tags only when at least one tag row exists. An
        /// empty list still runs the MasterTools bulk insert with zero rows.
        /// </summary>
        public void Add(List<WcfMasterTool> tools)
        {
            using (var toolsToAdd = new DataTable())
            {
                // Rows are added positionally from rowValues, so this column order must match the
                // order in which the loop below fills the array.
                toolsToAdd.Columns.Add("ID", typeof(int));
                toolsToAdd.Columns.Add("Deactivated", typeof(bool));
                toolsToAdd.Columns.Add("PartNumber", typeof(string));
                toolsToAdd.Columns.Add("Description", typeof(string));
                toolsToAdd.Columns.Add("IssueBehavior", typeof(int));
                toolsToAdd.Columns.Add("ImageUpdated", typeof(DateTime));
                toolsToAdd.Columns.Add("IssueUnit", typeof(int));
                toolsToAdd.Columns.Add("ReturnVerify", typeof(int));
                toolsToAdd.Columns.Add("IssueVerify", typeof(int));
                toolsToAdd.Columns.Add("DefaultTolerance", typeof(int));
                toolsToAdd.Columns.Add("RecordChildEvents", typeof(bool));
                toolsToAdd.Columns.Add("StatusOnTemplateMismatch", typeof(bool));
                // User defined field columns follow the twelve fixed ones, which is why rowValues
                // reserves 12 slots before them.
                toolsToAdd.AddUserDefinedColumnsToDataTable(UserDefinedFields);

                // Only Tag and MasterToolID are filled for these rows; ToolID and LocationID are
                // left null.
                using (var tagsToAdd = new DataTable())
                {
                    tagsToAdd.Columns.Add("Tag", typeof(string));
                    tagsToAdd.Columns.Add("ToolID", typeof(int));
                    tagsToAdd.Columns.Add("LocationID", typeof(int));
                    tagsToAdd.Columns.Add("MasterToolID", typeof(int));

                    // One array is reused for every tool; Rows.Add copies its values into the new
                    // row, so overwriting it on the next pass leaves earlier rows intact. With
                    // three user defined fields the array has 15 slots.
                    var rowValues = new object[12 + (UserDefinedFields?.Count ?? 0)];
                    for (int i = 0; i < tools.Count; i++)
                    {
                        int count = 0;
                        rowValues[count++] = tools[i].Id;
                        rowValues[count++] = tools[i].Deactivated;
                        rowValues[count++] = tools[i].PartNumber;
                        rowValues[count++] = tools[i].Description;
                        rowValues[count++] = tools[i].IssueBehavior;
                        rowValues[count++] = tools[i].ImageUpdated;
                        rowValues[count++] = tools[i].IssueUnit;
                        rowValues[count++] = tools[i].ReturnVerify;
                        rowValues[count++] = tools[i].IssueVerify;
                        rowValues[count++] = tools[i].DefaultTolerance;
                        rowValues[count++] = tools[i].RecordChildEvents;
                        rowValues[count++] = tools[i].StatusOnTemplateMismatch;
                        for (int j = 0; j < UserDefinedFields.Count; j++)
                        {
                            // A tool with fewer values than defined fields gets null in the
                            // remaining slots. With three fields and a one-element array, slot 12
                            // gets the value and slots 13 and 14 get null; a null array makes all
                            // three null.
                            if (tools[i].UserDefinedFields == null || tools[i].UserDefinedFields.Length < j + 1)
                            {
                                rowValues[count++] = null;
                            }
                            else
                            {
                                rowValues[count++] = tools[i].UserDefinedFields[j];
                            }
                        }

                        toolsToAdd.Rows.Add(rowValues);

                        if (tools[i].Tag != null)
                        {
                            tagsToAdd.Rows.Add(new object[] { tools[i].Tag, null, null, tools[i].Id });
                        }
                    }

                    // MasterTools go in before Tags, so the MasterToolID values carried by the tag
                    // rows are already present when the tags are written.
                    DalFactory.BulkInsert(mDbConnection, "MasterTools", toolsToAdd);
                    if (tagsToAdd.Rows.Count > 0)
                    {
                        DalFactory.BulkInsert(mDbConnection, "Tags", tagsToAdd);
                    }
                }
            }
        }

        public void Add(WcfMasterTool masterTool)
        {
            using (var command = DalFactory.GetDbCommand(@"
            " + (mUseIdentityPK ? @"
                DECLARE @masterToolId int
                DECLARE @table table (id int)
            " : string.Empty) + @"

            INSERT INTO MasterTools
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                PartNumber,
                Deactivated,
                Description,
                IssueBehavior,
                ImageUpdated,
                IssueUnit,
                ReturnVerify,
                IssueVerify,
                DefaultTolerance,
                RecordChildEvents,
                StatusOnTemplateMismatch
                " + UserDefinedFields.CreateUserDefinedFieldsForInsert(false) + @"
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID into @table" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @partNumber,
                @deactivated,
                @description,
                @issueBehavior,
                @imageUpdated,
                @issueUnit,
                @returnVerify,
                @issueVerify,
                @defaultTolerance,
                @recordChildEvents,
                @statusOnTemplateMismatch
                " + UserDefinedFields.CreateUserDefinedFieldsForInsert(true) + @"
            );

            " + (mUseIdentityPK ? "SELECT @masterToolId = id from @table;" : string.Empty) + @"

            " + (masterTool.Tag != null ?
                      @"
            INSERT INTO Tags
            (
                Tag,
                MasterToolID
            )
            VALUES
            (
                @tag,
                " +
                          (mUseIdentityPK ? "@masterToolId" : "@id") + @" 
            );
            "
                      : string.Empty) +
                      @"

            " + (mUseIdentityPK ? "SELECT id from @table;" : string.Empty) + @"
            ", mDbConnection))
            {

                // AddParameters also binds @tag when the batch has no tag insert; @id is added
                // only in the non-identity branch because only that SQL text refers to it.
                AddParameters(command, masterTool);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, masterTool.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    // OUTPUT INTO and the variable assignment return no rows, so the first value
                    // ExecuteScalar sees is the final SELECT id from @table, and it is written
                    // back onto the passed object.
                    masterTool.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Updates the fixed and user defined columns of the row whose ID equals masterTool.Id,
        /// then syncs its tag in the same batch. A null Tag deletes every tag row for that master
        /// tool. Otherwise existing tag rows get the new text, and one row is inserted only when
        /// none exists for that master tool.
        /// </summary>
        public void Update(WcfMasterTool masterTool)
        {
            using (var command = DalFactory.GetDbCommand(@"UPDATE MasterTools
            SET
                PartNumber = @partNumber,
                Deactivated = @deactivated,
                Description = @description,
                ImageUpdated = @imageUpdated,
                IssueUnit = @issueUnit,
                ReturnVerify = @returnVerify,
                IssueVerify = @issueVerify,
                DefaultTolerance = @defaultTolerance,
                RecordChildEvents = @recordChildEvents,
                StatusOnTemplateMismatch = @statusOnTemplateMismatch
                " + UserDefinedFields.CreateUserDefinedFieldsForUpdate() + @"
            WHERE MasterTools.ID = @targetId;

                " + (masterTool.Tag == null ? @"
                    DELETE FROM Tags WHERE MasterToolID = @targetId;
            "
                                             :
                                             @"
                    UPDATE Tags
                    SET
                        Tag = @tag
                    WHERE MasterToolID = @targetId;

            INSERT INTO Tags
            (
                Tag,
                MasterToolID
            )
            SELECT @tag, @targetId
            WHERE NOT EXISTS(
                SELECT 1 FROM Tags
                WHERE MasterToolID = @targetId);") + @"
            ", mDbConnection))
            {
                // @targetId carries masterTool.Id and serves both the MasterTools WHERE clause and
                // every tag statement in the batch.
                AddParameters(command, masterTool);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, masterTool.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes the master tool's tag rows and then its MasterTools row in one batch; an id that
        /// matches nothing deletes no rows.
        /// </summary>
        public void Delete(int id)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM Tags WHERE MasterToolId = @targetId;
				  DELETE FROM MasterTools WHERE MasterTools.ID = @targetId;", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every Tags row holding exactly this tag text that belongs to another master tool
        /// or to none, whatever its ToolID or LocationID. The row owned by masterToolId is kept. A
        /// null tag returns without touching the database.
        /// </summary>
        public void ClearTagNotAssignedToMasterTool(int masterToolId, string tag)
        {
            if (tag == null)
            {
                return;
            }

            using (var command = DalFactory.GetDbCommand(
                @"DELETE FROM Tags Where Tag = @targetTag AND (MasterToolID IS NULL OR MasterToolID <> @masterToolId)",
                    mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetTag", SqlDbType.NVarChar, tag ?? (object)DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the IDs of master tools whose IssueVerify equals verificationId, in reader
        /// order, or an empty list when none match; rows with a NULL IssueVerify never compare
        /// equal and are left out.
        /// </summary>
        public List<int> GetIdsForIssueVerification(int verificationId)
        {
            using (var command = DalFactory.GetDbCommand("SELECT ID FROM MasterTools WHERE IssueVerify = @verificationId",
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@verificationId", SqlDbType.Int, verificationId));
                using (var reader = command.ExecuteReader())
                {
                    var idsToReturn = new List<int>();

                    while (reader.Read())
                    {
                        idsToReturn.Add(Convert.ToInt32(reader["ID"]));
                    }

                    return idsToReturn;
                }
            }
        }

        /// <summary>
        /// Same lookup as GetIdsForIssueVerification, matched on ReturnVerify instead.
        /// </summary>
        public List<int> GetIdsForReturnVerification(int verificationId)
        {
            using (var command =
                DalFactory.GetDbCommand("SELECT ID FROM MasterTools WHERE ReturnVerify = @verificationId",
                    mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@verificationId", SqlDbType.Int, verificationId));
                using (var reader = command.ExecuteReader())
                {
                    var idsToReturn = new List<int>();

                    while (reader.Read())
                    {
                        idsToReturn.Add(Convert.ToInt32(reader["ID"]));
                    }

                    return idsToReturn;
                }
            }
        }



        public bool Reactivate(int masterToolId)
        {
            // @@ROWCOUNT is SQL Server syntax, so on SQLite the method throws
            // NotSupportedException before any SQL runs.
            if (DalFactory.SQLEngine == DalFactory.SQLEngineType.SQLite)
            {
                throw new System.NotSupportedException($"only supported on SQL server");
            }

            using (var command = DalFactory.GetDbCommand(@"UPDATE MasterTools SET Deactivated = 0 WHERE MasterTools.ID = @targetId AND Deactivated <> 0; SELECT @@ROWCOUNT", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, masterToolId));
                return DalFactory.CheckIfCommandReturnsNonZero(command);
            }
        }

        /// <summary>
        /// Shared by the single-row Add and Update, so it binds every parameter either SQL text may
        /// use. Values combined with ?? DBNull.Value are written as NULL when missing. The user
        /// defined field parameters are appended last from the tool's UserDefinedFields array.
        /// </summary>
        private void AddParameters(DbCommand command, WcfMasterTool masterTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@partNumber", SqlDbType.NVarChar, masterTool.PartNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, masterTool.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@description", SqlDbType.NVarChar, masterTool.Description));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueBehavior", SqlDbType.Int, masterTool.IssueBehavior));
            command.Parameters.Add(DalFactory.GetDbParameter("@imageUpdated", SqlDbType.DateTime, masterTool.ImageUpdated ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueUnit", SqlDbType.Int, masterTool.IssueUnit ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@returnVerify", SqlDbType.Int, masterTool.ReturnVerify ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@issueVerify", SqlDbType.Int, masterTool.IssueVerify ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@tag", SqlDbType.NVarChar, masterTool.Tag ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@defaultTolerance", SqlDbType.NVarChar, masterTool.DefaultTolerance ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@recordChildEvents", SqlDbType.Bit, masterTool.RecordChildEvents));
            command.Parameters.Add(DalFactory.GetDbParameter("@statusOnTemplateMismatch", SqlDbType.Bit, masterTool.StatusOnTemplateMismatch));
            command.AddUserDefinedFieldParametersToCommand(UserDefinedFields, masterTool.UserDefinedFields);
        }
    }
}
