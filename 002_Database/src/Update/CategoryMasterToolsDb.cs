/*
 * Maintains the link table between categories and master tools, one row per CategoryId and
 * MasterToolId pair, carried as a WcfIdRelation with Id1 as the category and Id2 as the master
 * tool. The single and bulk adds write pairs directly, and the getters read them back in either
 * direction. UpdateMasterToolsForCategory replaces a category's whole set of master tools: it
 * stages the wanted ids in temporary tables, merges them into the link table, and, when logging is
 * on, turns each inserted or deleted row into an EventLog entry that it returns. The constructor
 * used decides whether those entries are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Can be used to update the relational table between categories and master tools.
    /// </summary>
    public class CategoryMasterToolsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        /// <summary>
        /// Every command runs on this connection, and the class never opens or closes it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True when the instance is built from a bare connection; UpdateMasterToolsForCategory
        /// then writes no EventLog rows and returns an empty list.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Set to -1 in the log-free mode; it is read only by AddLoggingParameters, which runs only
        /// when logs are written.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at its default by the bare-connection constructor, which matters nowhere since it
        /// is only bound into event log commands.
        /// </summary>
        private readonly System.DateTime mLogTime;

        public CategoryMasterToolsDb(DbConnection dbConnection)
        {
            this.mDbConnection = dbConnection;
            this.mSuppressLogs = true;
            this.mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Takes the connection, employee and timestamp from the log information, so every event
        /// written by this instance shares one time and one responsible employee.
        /// </summary>
        public CategoryMasterToolsDb(ChangeLogging.LogInfo logInformation)
        {
            this.mSuppressLogs = false;
            this.mDbConnection = logInformation.DbConnection;
            this.mResponsibleEmployeeId = logInformation.EmployeeId;
            this.mLogTime = logInformation.LogTime;
        }

        public void Add(WcfIdRelation category_MasterTool)
        {
            // Id1 goes into CategoryId and Id2 into MasterToolId; the bulk add and GetListOfAll
            // use the same mapping.
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO Categories_MasterTools (CategoryId, MasterToolId)
            VALUES (@categoryId, @masterToolId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, category_MasterTool.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, category_MasterTool.Id2));

                command.ExecuteNonQuery();
            }
        }

        public void Add(List<WcfIdRelation> categories_MasterTools)
        {
            // Columns are named and ordered after the link table, each relation becomes one row,
            // and the whole table goes to the database in one bulk insert; an empty list gives an
            // empty table.
            using (DataTable dataTable = new DataTable())
            {
                dataTable.Columns.Add("CategoryId", typeof(int));
                dataTable.Columns.Add("MasterToolId", typeof(int));

                for (int i = 0; i < categories_MasterTools.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { categories_MasterTools[i].Id1, categories_MasterTools[i].Id2 });
                }

                DalFactory.BulkInsert(mDbConnection, "Categories_MasterTools", dataTable);
            }
        }

        /// <summary>
        /// Makes masterToolIds the exact set for categoryId. Ids missing from the table are added,
        /// rows of this category whose id is not in the list are removed, and rows of other
        /// categories are left alone. An empty list removes every master tool from the category.
        /// Returns the logged events, or an empty list when logs are suppressed.
        /// </summary>
        public List<WcfEventLog> UpdateMasterToolsForCategory(int categoryId, List<int> masterToolIds)
        {
            List<WcfEventLog> events;

            // The ids go into a one-column table so they reach the temporary table in one bulk
            // insert instead of one parameter each.
            using (DataTable dataTable = new DataTable())
            {
                dataTable.Columns.Add("MasterToolId", typeof(int));

                for (int i = 0; i < masterToolIds.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { masterToolIds[i] });
                }

                // TempMasterTools holds the wanted ids; TempLog receives one row per change the
                // merge makes, with the merge action text and the affected master tool id.
                using (DbCommand command = DalFactory.GetDbCommand($@"{DalFactory.CREATE_TEMP_TABLE}TempMasterTools
                (
                    MasterToolId   int
                );
                {DalFactory.CREATE_TEMP_TABLE}TempLog
                (
                    Change       nvarchar(10),
                    MasterToolId int
                );", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempMasterTools", dataTable);
            }
            
            if (DalFactory.SupportsMerge)
            {
                int updateCount;
                // Example: the category holds tools 1 and 2 and the list is 2 and 3. Tool 3 has no
                // target match and is inserted, tool 1 has no source match and is deleted, and
                // tool 2 is untouched, so TempLog gets ('INSERT', 3) and ('DELETE', 1). The
                // CategoryId test on the delete branch stops the merge from deleting other
                // categories' rows, which never match the source. COALESCE takes the id from
                // INSERTED for inserts and from DELETED for deletes, as the other side is NULL.
                using (DbCommand command = DalFactory.GetDbCommand($@"
                MERGE Categories_MasterTools AS cm
                USING
                (SELECT MasterToolId FROM #TempMasterTools) AS Source
                    ON (cm.MasterToolId = Source.MasterToolId AND cm.CategoryId = @categoryId)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (CategoryId, MasterToolId)
                    VALUES (@categoryId, Source.MasterToolId)
                    WHEN NOT MATCHED BY SOURCE AND cm.CategoryId = @categoryId THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.MasterToolId, DELETED.MasterToolId) MasterToolId
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, categoryId));

                    // The rows-affected count equals the number of changes, so it sizes the events
                    // list; in the example above it is 2.
                    updateCount = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    events = new List<WcfEventLog>(updateCount);
                    // The category's name is stored as the Data of every event; if the category
                    // cannot be found, the literal text "null" is stored instead.
                    string categoryName = new Getters.WcfCategoryGetter(mDbConnection, null, null).GetByPrimaryKey(categoryId)?.Name ?? "null";

                    // Only log changes.
                    using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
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
                        temp.MasterToolId,
                        @categoryName
                    FROM #TempLog temp",
                        mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, categoryId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@categoryName", SqlDbType.NVarChar, categoryName));
                        AddLoggingParameters(command);

                        // OUTPUT INSERTED.* returns each event row just written, one per TempLog
                        // row. A TempLog action of 'INSERT' becomes an added event and any other
                        // action a deleted event, and each row is read back into a WcfEventLog for
                        // the result.
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                events.Add(Database.Update.EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    events = new List<WcfEventLog>(0);
                }

            }
            else
            {
                // Without MERGE no per-change log can be built, so this path supports only the
                // log-suppressed mode, and a logging instance gets NotImplementedException.
                if (!mSuppressLogs)
                {
                    throw new System.NotImplementedException();
                }
                events = new List<WcfEventLog>(0);
                // Deleting every row of the category and then inserting the wanted ids gives the
                // same final set as the merge, but records no individual changes.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                    DELETE FROM Categories_MasterTools WHERE CategoryId = @categoryId;

                    INSERT INTO Categories_MasterTools (CategoryId, MasterToolId)
                        SELECT @categoryId, MasterToolId FROM TempMasterTools
                ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, categoryId));

                    command.ExecuteNonQuery();
                }
            }

            // Both temporary tables are dropped after either path, so a later call on the same
            // connection can create them again.
            using (DbCommand command = DalFactory.GetDbCommand(@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempMasterTools;", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            return events;
        }
        

        /// <summary>
        /// Binds the values shared by every event row this instance writes: the log time, the
        /// employee, the add and delete action ids chosen per change, the data type and the parent
        /// source id.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)ToolControlSystem.Enums.LogActions.CategoryMasterToolAdded));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, (int)ToolControlSystem.Enums.LogActions.CategoryMasterToolDeleted));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)ToolControlSystem.Enums.EventLogDataTypes.Category));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, ToolControlSystem.EventLog.EventLog.CHANGE_SYMBOL));
            command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID));
        }

        /// <summary>
        /// Reads every link row into a relation with Id1 as CategoryId and Id2 as MasterToolId; an
        /// empty table gives an empty list.
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT CategoryId, MasterToolId FROM Categories_MasterTools", mDbConnection))
            {
                List<WcfIdRelation> relations = new List<WcfIdRelation>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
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
        /// Returns the master tool ids linked to the category in whatever order the database
        /// yields, as the query has no ORDER BY; an unknown category gives an empty list.
        /// </summary>
        public List<int> GetMasterToolsForCategory(int categoryId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT MasterToolId FROM Categories_MasterTools WHERE CategoryId = @categoryId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@categoryId", SqlDbType.Int, categoryId));

                List<int> masterToolIds = new List<int>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        masterToolIds.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return masterToolIds;
            }
        }

        /// <summary>
        /// The reverse lookup returns the category ids linked to the master tool, and an empty list
        /// when there are none.
        /// </summary>
        public List<int> GetCategoriesForMasterTool(int masterToolId)
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT CategoryId FROM Categories_MasterTools WHERE MasterToolId = @masterToolId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, masterToolId));

                List<int> categories = new List<int>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        categories.Add(Convert.ToInt32(reader[0]));
                    }
                }

                return categories;
            }
        }
    }
}
