/*
 * Reads and writes location templates and their links to location generics, kept in
 * LocationTemplates and LocationTemplates_Generics, over one DbConnection held for the object's
 * life. The constructor chosen fixes two things: whether template ids come from the database or
 * from the caller, and whether link changes produce EventLog rows. Link syncing loads the wanted
 * set into a session temp table and then reconciles it in one of two ways. A MERGE records each
 * change into a second temp table, which can then become event log rows. When MERGE is unavailable
 * and logging is off, three plain statements do the work instead. Reads rebuild each template from
 * a LEFT JOIN ordered by id, grouping consecutive rows that share an id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Database.ChangeLogging;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Serves single-template updates through IDbUpdater and bulk loads of templates and of link
    /// rows through the two IDbUpdaterBulk interfaces, all on the same connection.
    /// </summary>
    public class LocationTemplateDb : IDbUpdater<WcfTemplateUpdate>, IDbUpdaterBulk<WcfTemplate>, IDbUpdaterBulk<WcfTemplate_Generic>
    {
        /// <summary>
        /// Every command in the instance runs on this connection, except GetMaxId. The '#' temp
        /// tables made during link syncing belong to its session, so the create, bulk load, merge
        /// and drop steps must all go through it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// When true, link syncs return an empty event list and no EventLog rows are written. The
        /// non-MERGE path may only be used while this is true.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Written to EventLog.EmployeeId. It is -1 when the logless constructor was used.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at default(DateTime) by the logless constructor; it is only read when logging is
        /// on.
        /// </summary>
        private readonly DateTime mLogTime;
        /// <summary>
        /// When true, the database assigns template ids and Add reads the new id back. When false,
        /// the caller's template.Id is inserted as is.
        /// </summary>
        private bool mUseIdentityPK;
        /// <summary>
        /// The LEFT JOIN keeps templates that have no links; such a template yields one row whose
        /// generic and wo columns are NULL.
        /// </summary>
        private const string SelectClause = @"SELECT lt.*, ltg.LocationGenericsId AS generic, ltg.WorkOrderEnabled AS wo
                FROM LocationTemplates lt
                LEFT JOIN LocationTemplates_Generics ltg ON ltg.LocationTemplatesId = lt.Id";
        /// <summary>
        /// GetListOfAll depends on this ordering, because it starts a new template each time the id
        /// changes between consecutive rows.
        /// </summary>
        private const string OrderByClause = @"ORDER BY lt.Id";

        /// <summary>
        /// Use this constructor for suppressing logs.
        /// </summary>
        public LocationTemplateDb(DbConnection dbConnection, bool useIdentityPK)
        {
            // With this constructor mLogTime stays default, so it must never reach the logging
            // SQL; mSuppressLogs being true prevents that.
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
            mUseIdentityPK = useIdentityPK;
        }

        /// <summary>
        /// Use this constructor if the data should be logged when the update is done.
        /// </summary>
        public LocationTemplateDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
            // The logging path always uses database-assigned ids.
            mUseIdentityPK = true;
        }

        /// <summary>
        /// Inserts one template. When mUseIdentityPK is true, the generated id is written back into
        /// template.Id so later steps and the caller can use it.
        /// </summary>
        public void Add(WcfTemplateUpdate template)
        {
            // The column list and values list each change by the same optional ID part. OUTPUT
            // INSERTED.ID is added only in identity mode, so that ExecuteScalar has a value to
            // return.
            using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO LocationTemplates
            (
                " + (mUseIdentityPK ? string.Empty : @"ID, ") + @"
                Name
            )
            " + (mUseIdentityPK ? @"OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : @"@id, ") + @"
                @name
            )", mDbConnection))
            {
                AddParameters(command, template);
                if (!mUseIdentityPK) 
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, template.Id));
                    command.ExecuteNonQuery();
                }
                else
                {
                    // The cast assumes ID is an int column. After this line the template carries
                    // its new key, which the link sync below needs.
                    template.Id = (int) command.ExecuteScalar();
                }
            }

            // Links are written here only on the log-suppressing path, where the returned event
            // list is empty anyway.
            if (mSuppressLogs && template.Generics != null)
            {
                UpdateLocationGenericsForTemplate(template.Id, template.Generics);
            }
        }

        /// <summary>
        /// Bulk loads templates with explicit ids. The ID column is filled from templates[i].Id
        /// whatever mUseIdentityPK is.
        /// </summary>
        public void Add(List<WcfTemplate> templates)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("ID", typeof(int));
                table.Columns.Add("Name", typeof(string));

                for (int i = 0; i < templates.Count; i++)
                {
                    // Column order follows the Columns.Add calls above: Id first, then DisplayName
                    // as Name.
                    table.Rows.Add(templates[i].Id, templates[i].DisplayName);
                }

                DalFactory.BulkInsert(mDbConnection, "LocationTemplates", table);
            }
        }

        /// <summary>
        /// Bulk loads rows straight into the link table. Nothing checks for duplicates or for
        /// missing templates or generics before the load.
        /// </summary>
        public void Add(List<WcfTemplate_Generic> links)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("LocationTemplatesId", typeof(int));
                table.Columns.Add("LocationGenericsId", typeof(int));
                table.Columns.Add("WorkOrderEnabled", typeof(bool));

                for (int i = 0; i < links.Count; i++)
                {
                    // Each row holds template id, generic id and work-order flag, matching the
                    // three columns declared above.
                    table.Rows.Add(links[i].TemplateId, links[i].GenericId, links[i].WorkOrderEnabled);
                }

                DalFactory.BulkInsert(mDbConnection, "LocationTemplates_Generics", table);
            }
        }

        /// <summary>
        /// Shared by Add and Update. Name is the only non-key column either statement writes.
        /// </summary>
        private void AddParameters(DbCommand command, WcfTemplateUpdate template)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, template.Name));
        }

        /// <summary>
        /// Renames the row with template.Id. If no row has that id, zero rows change and no error
        /// is raised.
        /// </summary>
        public void Update(WcfTemplateUpdate template)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE LocationTemplates
            SET Name = @name
            WHERE LocationTemplates.ID = @targetId", mDbConnection))
            {
                AddParameters(command, template);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, template.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only the LocationTemplates row is removed by this statement. Link rows are not touched
        /// here.
        /// </summary>
        public void Delete(WcfTemplateUpdate template)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"DELETE FROM LocationTemplates WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, template.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This frees a name for template id by renaming any other template that holds it. Each
        /// such row gets a placeholder suffixed with its own id. For example, a row with id 3 gets
        /// a name ending in "_3". A null name binds as DBNull and matches no row.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE LocationTemplates SET Name = ('LOCTEMPLATES_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, (object)name ?? DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Makes the links of one template equal the given generics array. Generics missing from
        /// the array are unlinked, new ones are linked, and rows whose work-order flag differs are
        /// updated. Returns the EventLog rows written, or an empty list when logs are suppressed.
        /// An empty array removes every link of the template.
        /// </summary>
        public List<WcfEventLog> UpdateLocationGenericsForTemplate(int templateId, WcfTemplateGenericJunction[] generics)
        {
            using (DataTable table = new DataTable())
            {
                // These column names must match the temp table columns created below, since the
                // bulk load copies this table into TempGenerics.
                table.Columns.Add("GenericId", typeof(int));
                table.Columns.Add("WorkOrderEnabled", typeof(int));
                for (int i = 0; i < generics.Length; i++)
                {
                    table.Rows.Add(generics[i].GenericId, generics[i].WorkOrderEnabled);
                }

                // TempGenerics holds the wanted state. TempLog receives one row per change made by
                // the MERGE: its action, the affected generic, and the new flag.
                using (DbCommand command = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + @"TempGenerics
                (
                    GenericId      int,
                    WorkOrderEnabled bit
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change       nvarchar(10),
                    GenericId   int,
                    NewWorkOrderEnabled bit
                );", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                // The DataTable is disposed when this block ends, but its rows are already copied
                // into the temp table on the server.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + @"TempGenerics", table);
            }

            List<WcfEventLog> results;
            // The MERGE branch is the only one that can log. The other branch refuses to run when
            // logging is on.
            if (DalFactory.SupportsMerge)
            {
                int rows;
                // Source rows are matched on generic id within this template only. WHEN MATCHED
                // fires only when the flag differs, so unchanged links are neither rewritten nor
                // logged. The NOT MATCHED BY SOURCE branch also tests the template id. Without
                // that test, every other template's links would count as unmatched and be deleted,
                // because the source holds only this template's generics.
                using (DbCommand command = DalFactory.GetDbCommand(@"MERGE LocationTemplates_Generics AS ltg
                USING
                (SELECT GenericId, WorkOrderEnabled FROM #TempGenerics) AS Source
                    ON (ltg.LocationGenericsId = Source.GenericId AND ltg.LocationTemplatesId = @templateId)
                    WHEN MATCHED AND ltg.WorkOrderEnabled <> Source.WorkOrderEnabled THEN
                        UPDATE SET WorkOrderEnabled = Source.WorkOrderEnabled
                    WHEN NOT MATCHED BY TARGET THEN
                        INSERT (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled)
                        VALUES (@templateId, Source.GenericId, Source.WorkOrderEnabled)
                    WHEN NOT MATCHED BY SOURCE AND ltg.LocationTemplatesId = @templateId THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.LocationGenericsId, DELETED.LocationGenericsId) GenericId,
                    INSERTED.WorkOrderEnabled NewWorkOrderEnabled
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
                    // Used only as the starting capacity of the result list. It is the number of
                    // rows the MERGE inserted, updated or deleted.
                    rows = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    results = new List<WcfEventLog>(rows);
                    // Turns each TempLog row into one EventLog row and returns the inserted rows
                    // through OUTPUT INSERTED.*. The CASE tests DELETE before looking at the flag,
                    // because NewWorkOrderEnabled comes from INSERTED and is NULL for deletes. For
                    // example, a row with Change 'UPDATE' and NewWorkOrderEnabled 1 gets
                    // @woEnabledActionId. Data joins the two names, giving "Dock (Crane)" for
                    // template Dock and generic Crane. The INNER JOINs drop any change whose
                    // template or generic row cannot be found.
                    using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO EventLog
(
   EventTime
  ,ActionId
  ,EmployeeId
  ,ParentSourceID
  ,DataType
  ,DataIdIs
  ,Data
)
OUTPUT
  INSERTED.*
SELECT
   @time
  ,CASE
     WHEN temp.Change = 'INSERT' THEN @addActionId
     WHEN temp.Change = 'DELETE' THEN @deleteActionId
     ELSE CASE
       WHEN temp.NewWorkOrderEnabled = 1 THEN  @woEnabledActionId
       ELSE @woDisabledActionId
       END
   END
  ,@employeeId
  ,@parentSourceId
  ,@dataType
  ,@templateId
  ,templates.Name + ' (' + generic.Name + ')'
FROM #TempLog temp
INNER JOIN LocationTemplates templates ON templates.Id = @templateId
INNER JOIN LocationGenerics generic ON generic.Id = temp.GenericId", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                        command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                        // A fixed ParentSourceID of 1 is written for every link event.
                        command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, 1));
                        command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, EventLogDataTypes.LocationTemplates));
                        command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, LogActions.LocationTemplateGenericAdded));
                        command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, LogActions.LocationTemplateGenericDeleted));
                        command.Parameters.Add(DalFactory.GetDbParameter("@woEnabledActionId", SqlDbType.Int, LogActions.LocationTemplateGenericWorkOrderEnabledEnabled));
                        command.Parameters.Add(DalFactory.GetDbParameter("@woDisabledActionId", SqlDbType.Int, LogActions.LocationTemplateGenericWorkOrderEnabledDisabled));
                        // Each row returned by OUTPUT INSERTED.* is parsed by EventLogDb. The
                        // column order therefore follows the EventLog table itself.
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    results = new List<WcfEventLog>(0);
                }
            }
            else
            {
                if (!mSuppressLogs)
                {
                    // The three-statement path below records nothing in TempLog, so it cannot
                    // produce event logs.
                    throw new NotSupportedException();
                }

                results = new List<WcfEventLog>(0);
                // These statements run in order: update the flags of existing links, insert the
                // missing links, then delete the links not wanted. The insert must come after the
                // update, so new rows are not compared again. The delete must come last, so rows
                // just inserted are already present and kept.
                using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE LocationTemplates_Generics
                    SET WorkOrderEnabled = (
                        SELECT WorkOrderEnabled FROM TempGenerics 
                        WHERE LocationTemplates_Generics.LocationGenericsId = TempGenerics.GenericId
                            AND LocationTemplates_Generics.LocationTemplatesId = @templateId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempGenerics
                        WHERE LocationTemplates_Generics.LocationGenericsId = TempGenerics.GenericId
                            AND LocationTemplates_Generics.LocationTemplatesId = @templateId);

                    INSERT INTO LocationTemplates_Generics (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled)
                        SELECT @templateId, GenericId, WorkOrderEnabled FROM TempGenerics
                        WHERE NOT EXISTS (
                            SELECT 1 FROM LocationTemplates_Generics
                            WHERE LocationTemplates_Generics.LocationGenericsId = TempGenerics.GenericId
                                AND LocationTemplates_Generics.LocationTemplatesId = @templateId);

                    DELETE FROM LocationTemplates_Generics
                        WHERE LocationTemplatesId = @templateId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempGenerics
                                WHERE LocationTemplates_Generics.LocationGenericsId = TempGenerics.GenericId
                                    AND LocationTemplates_Generics.LocationTemplatesId = @templateId);", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@templateId", SqlDbType.Int, templateId));
                    command.ExecuteNonQuery();
                }
            }

            // Drops both temp tables so a later call on the same session can create them again.
            // Otherwise the CREATE at the start would fail.
            using (DbCommand command = DalFactory.GetDbCommand(@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempGenerics;", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            return results;
        }

        /// <summary>
        /// Does the same reconciliation as UpdateLocationGenericsForTemplate with the roles
        /// swapped: one generic is fixed and the array lists the templates linked to it. Each event
        /// row takes DataIdIs from the affected template rather than from a single fixed id.
        /// </summary>
        public List<WcfEventLog> UpdateLocationTemplatesForGeneric(int genericId, WcfTemplateGenericJunction[] templates)
        {
            using (DataTable table = new DataTable())
            {
                // These column names must match TempTemplates, which the bulk load below fills
                // from this table.
                table.Columns.Add("TemplateId", typeof(int));
                table.Columns.Add("WorkOrderEnabled", typeof(int));
                for (int i = 0; i < templates.Length; i++)
                {
                    // The TemplateId column is filled from each element's GenericId property.
                    table.Rows.Add(templates[i].GenericId, templates[i].WorkOrderEnabled);
                }

                using (DbCommand command = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + @"TempTemplates
                (
                    TemplateId      int,
                    WorkOrderEnabled bit
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change       nvarchar(10),
                    TemplateId   int,
                    NewWorkOrderEnabled bit
                );", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + @"TempTemplates", table);
            }

            List<WcfEventLog> results;
            if (DalFactory.SupportsMerge)
            {
                int rows;
                // Matching is on template id within this generic only. The NOT MATCHED BY SOURCE
                // branch is limited to @genericId, so links of other generics are left alone.
                using (DbCommand command = DalFactory.GetDbCommand(@"MERGE LocationTemplates_Generics AS ltg
                USING
                (SELECT TemplateId, WorkOrderEnabled FROM #TempTemplates) AS Source
                    ON (ltg.LocationTemplatesId = Source.TemplateId AND ltg.LocationGenericsId = @genericId)
                    WHEN MATCHED AND ltg.WorkOrderEnabled <> Source.WorkOrderEnabled THEN
                        UPDATE SET WorkOrderEnabled = Source.WorkOrderEnabled
                    WHEN NOT MATCHED BY TARGET THEN
                        INSERT (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled)
                        VALUES (Source.TemplateId, @genericId, Source.WorkOrderEnabled)
                    WHEN NOT MATCHED BY SOURCE AND ltg.LocationGenericsId = @genericId THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.LocationTemplatesId, DELETED.LocationTemplatesId) TemplateId,
                    INSERTED.WorkOrderEnabled NewWorkOrderEnabled
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@genericId", SqlDbType.Int, genericId));
                    rows = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    results = new List<WcfEventLog>(rows);
                    // Same CASE logic as the template-side log insert. Here both DataIdIs and the
                    // template join come from temp.TemplateId, so one event can name a different
                    // template per row.
                    using (DbCommand command = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,ParentSourceID
  ,DataType
  ,DataIdIs
  ,Data
)
OUTPUT
   INSERTED.*
SELECT
   @time
  ,CASE
     WHEN temp.Change = 'INSERT' THEN @addActionId
     WHEN temp.Change = 'DELETE' THEN @deleteActionId
     ELSE CASE
       WHEN temp.NewWorkOrderEnabled = 1 THEN  @woEnabledActionId
       ELSE @woDisabledActionId
       END
   END
  ,@employeeId
  ,@parentSourceId
  ,@dataType
  ,temp.TemplateId
  ,templates.Name + ' (' + generic.Name + ')'
FROM #TempLog temp
INNER JOIN LocationTemplates templates ON templates.Id = temp.TemplateId
INNER JOIN LocationGenerics generic ON generic.Id = @genericId", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@genericId", SqlDbType.Int, genericId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                        command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, 1));
                        command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, EventLogDataTypes.LocationTemplates));
                        command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, LogActions.LocationTemplateGenericAdded));
                        command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, LogActions.LocationTemplateGenericDeleted));
                        command.Parameters.Add(DalFactory.GetDbParameter("@woEnabledActionId", SqlDbType.Int, LogActions.LocationTemplateGenericWorkOrderEnabledEnabled));
                        command.Parameters.Add(DalFactory.GetDbParameter("@woDisabledActionId", SqlDbType.Int, LogActions.LocationTemplateGenericWorkOrderEnabledDisabled));
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    results = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // The fallback path records no changes, so logging is refused here as well.
                if (!mSuppressLogs)
                {
                    throw new NotSupportedException();
                }

                results = new List<WcfEventLog>(0);
                // Same update, insert, delete order as the template-side fallback, with template
                // and generic swapped in every condition.
                using (DbCommand command = DalFactory.GetDbCommand(@"UPDATE LocationTemplates_Generics
                    SET WorkOrderEnabled = (
                        SELECT WorkOrderEnabled FROM TempTemplates 
                        WHERE LocationTemplates_Generics.LocationTemplatesId = TempTemplates.TemplateId
                            AND LocationTemplates_Generics.LocationGenericsId = @genericId)
                    WHERE EXISTS (
                        SELECT 1 FROM TempTemplates
                        WHERE LocationTemplates_Generics.LocationTemplatesId = TempTemplates.TemplateId
                            AND LocationTemplates_Generics.LocationGenericsId = @genericId);

                    INSERT INTO LocationTemplates_Generics (LocationTemplatesId, LocationGenericsId, WorkOrderEnabled)
                        SELECT TemplateId, @genericId, WorkOrderEnabled FROM TempTemplates
                        WHERE NOT EXISTS (
                            SELECT 1 FROM LocationTemplates_Generics
                            WHERE LocationTemplates_Generics.LocationTemplatesId = TempTemplates.TemplateId
                                AND LocationTemplates_Generics.LocationGenericsId = @genericId);

                    DELETE FROM LocationTemplates_Generics
                        WHERE LocationGenericsId = @genericId
                            AND NOT EXISTS (
                                SELECT 1 FROM TempTemplates
                                WHERE LocationTemplates_Generics.LocationTemplatesId = TempTemplates.TemplateId
                                    AND LocationTemplates_Generics.LocationGenericsId = @genericId);", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@genericId", SqlDbType.Int, genericId));
                    command.ExecuteNonQuery();
                }
            }

            // Drops both temp tables so the next call on this session can create them again.
            using (DbCommand command = DalFactory.GetDbCommand(@"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempTemplates;", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            return results;
        }

        /// <summary>
        /// Reads bare id and name pairs with no links and no ordering. It pairs with the bulk
        /// Add(List&lt;WcfTemplate&gt;) for copying templates.
        /// </summary>
        public List<WcfTemplate> GetListOfAllTemplatesOnly()
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT ID, Name FROM LocationTemplates", mDbConnection))
            {
                List<WcfTemplate> results = new List<WcfTemplate>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reads by position, so the SELECT column order (ID, then Name) must stay
                        // as written.
                        results.Add(new WcfTemplate(Convert.ToInt32(reader[0]), Convert.ToString(reader[1])));
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Reads every link row without ordering, in the shape the bulk
        /// Add(List&lt;WcfTemplate_Generic&gt;) takes back.
        /// </summary>
        public List<WcfTemplate_Generic> GetListOfAllLinksOnly()
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT LocationTemplatesId, LocationGenericsId, WorkOrderEnabled FROM LocationTemplates_Generics", mDbConnection))
            {
                List<WcfTemplate_Generic> results = new List<WcfTemplate_Generic>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        results.Add(new WcfTemplate_Generic(Convert.ToInt32(reader[0]), Convert.ToInt32(reader[1]), Convert.ToBoolean(reader[2])));
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Builds one WcfTemplateUpdate per template, gathering all its link rows into Generics.
        /// For example, rows (1,g5), (1,g7), (2,NULL) give template 1 with two junctions and
        /// template 2 with an empty array.
        /// </summary>
        public List<WcfTemplateUpdate> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand(SelectClause + @" " + OrderByClause, mDbConnection))
            {
                List<WcfTemplateUpdate> results = new List<WcfTemplateUpdate>();
                WcfTemplateUpdate template = null;
                List<WcfTemplateGenericJunction> generics = new List<WcfTemplateGenericJunction>();
                // -1 acts as "no template yet", so the first row always starts a new template.
                int currentId = -1;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = Convert.ToInt32(reader["Id"]);
                        // A new id means the previous template's rows are finished. This grouping
                        // is only correct because OrderByClause keeps each template's rows
                        // together.
                        if (id != currentId)
                        {
                            currentId = id;
                            if (template != null)
                            {
                                template.Generics = generics.ToArray();
                                results.Add(template);
                            }
                            // The list is reused across templates. ToArray above has already
                            // copied its contents, so clearing it does not affect the template
                            // just stored.
                            generics.Clear();
                            template = new WcfTemplateUpdate()
                            {
                                Id = id,
                                Name = Convert.ToString(reader["Name"])
                            };
                        }

                        // A NULL generic comes from the LEFT JOIN for a template with no links, so
                        // no junction is added.
                        if (!Convert.IsDBNull(reader["generic"]))
                        {
                            generics.Add(new WcfTemplateGenericJunction(
                                Convert.ToInt32(reader["generic"]), 
                                Convert.ToBoolean(reader["wo"])));
                        }
                    }
                    // The loop only stores a template when the next id appears, so the last
                    // template is stored here. When there are no rows, template is null and
                    // nothing is added.
                    if (template != null)
                    {
                        template.Generics = generics.ToArray();
                        results.Add(template);
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Returns null when no template has the id. Otherwise it returns the template with every
        /// linked generic.
        /// </summary>
        public WcfTemplateUpdate GetById(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand(SelectClause + @" WHERE lt.Id = @targetId " + OrderByClause, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                WcfTemplateUpdate template = null;
                List<WcfTemplateGenericJunction> generics = new List<WcfTemplateGenericJunction>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        template = new WcfTemplateUpdate()
                        {
                            Id = Convert.ToInt32(reader["Id"]),
                            Name = Convert.ToString(reader["Name"])
                        };

                        // A do-while is used because the first row has already been read by the if
                        // above, and its generic must not be skipped.
                        do
                        {
                            if (!Convert.IsDBNull(reader["generic"]))
                            {
                                generics.Add(new WcfTemplateGenericJunction(
                                    Convert.ToInt32(reader["generic"]), 
                                    Convert.ToBoolean(reader["wo"])));
                            }
                        } while (reader.Read());

                        template.Generics = generics.ToArray();
                    }
                }
                return template;
            }
        }

        public IScreenObject GetTemplateNameDisplay(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT Name FROM LocationTemplates WHERE ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));
                // ExecuteScalar returns null when no row matches, which gives a null result below.
                string name = (string)command.ExecuteScalar();
                return name == null ? null : new WcfTemplate(id, name);
            }
        }

        /// <summary>
        /// Returns -1 for a blank or whitespace name or when nothing matches. If several rows share
        /// the name, the first one the reader returns is used.
        /// </summary>
        public int GetIdByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return -1;
            }

            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT ID FROM LocationTemplates WHERE Name = @name", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? Convert.ToInt32(reader["ID"]) : -1;
                }
            }
        }

        /// <summary>
        /// The maximum location template id in use.
        /// </summary>
        public virtual int GetMaxId(DbConnection dbConnection)
        {
            // COALESCE turns the NULL that MAX gives on an empty table into 0. The query runs on
            // the connection passed in, not on mDbConnection.
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT COALESCE(MAX(ID),0) FROM LocationTemplates", dbConnection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }
}
