/*
 * Keeps the links between audit types and locations in the AuditTypes_Locations table, and reads
 * them back. Each instance is bound to one DbConnection. The LogInfo constructor also turns on
 * event logging, using one employee id and one time. Both Update methods follow the same flow.
 * They bulk-copy the wanted ids into a temporary table, then run a MERGE that brings the link
 * table in line with it. The MERGE's OUTPUT records each insert or delete in a second temporary
 * table. When logging is on, those records become EventLog rows, and at the end both temporary
 * tables are dropped. The getters run single SELECTs, some joined to LocationsClosure to reach
 * ancestor locations.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.EventLog;

namespace Database.Update
{
    /// <summary>
    /// Used to update the information in the AuditTypes_Locations and fill it with information
    /// from another database.
    /// </summary>
    public class AuditTypesLocationsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        /// <summary>
        /// Every command in this class runs on this connection. The Update methods create temporary
        /// tables on it and later drop them, so the create, merge and drop steps must all share
        /// this one connection.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True only when built with the DbConnection constructor. When true, the Update methods
        /// write no EventLog rows and return empty lists, and UpdateAuditTypesForLocation first
        /// removes audit type ids that have no AuditTypes row.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Set to -1 by the no-logging constructor; it reaches EventLog only through
        /// AddLoggingParameters, which runs only when logging is on.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;

        /// <summary>
        /// No logs version of the class
        /// </summary>
        /// <param name="dbConnection"></param>
        public AuditTypesLocationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Logging constructor: the connection, employee id and time all come from logInformation,
        /// so every EventLog row written by this instance has the same time and employee.
        /// </summary>
        public AuditTypesLocationsDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }


        /// <summary>
        /// Adds an AuditTypes_Locations relation to the database
        /// WARNING: This method does not support logging.
        /// </summary>
        /// <param name="auditTypeLocation"></param>
        public void Add(WcfIdRelation auditTypeLocation)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO AuditTypes_Locations (AuditTypeID, LocationID)
            VALUES (@auditTypeID, @locationID)", mDbConnection))
            {
                // Id1 is stored as AuditTypeID and Id2 as LocationID; the bulk Add and
                // GetListOfAll use the same mapping.
                command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeLocation.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, auditTypeLocation.Id2));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds a list of AuditTypes_Locations relations to the database
        /// WARNING: This method does not support logging.
        /// </summary>
        /// <param name="auditTypeLocations"></param>
        public void Add(List<WcfIdRelation> auditTypeLocations)
        {
            // An in-memory table whose columns are named after the target columns, so
            // DalFactory.BulkInsert can copy all pairs in one call rather than one INSERT per
            // pair; an empty list gives an empty table.
            using (DataTable dt = new DataTable())
            {
                dt.Columns.Add("AuditTypeID", typeof(int));
                dt.Columns.Add("LocationID", typeof(int));

                for (int i = 0; i < auditTypeLocations.Count; i++)
                {
                    // Values follow the column order above: Id1 (audit type) first, then Id2
                    // (location).
                    dt.Rows.Add(new object[] { auditTypeLocations[i].Id1, auditTypeLocations[i].Id2 });
                }

                DalFactory.BulkInsert(mDbConnection, "AuditTypes_Locations", dt);
            }
        }


        /// <summary>
        /// Updates the audit types for the given location. The audit types which exist for the location are compared to the audit types in the list,
        /// if there are changes made then they are updated on the database,
        /// e.g. If the location has audit types Office and Workshop and the list is Workshop and Auditing,
        /// the Workshop entry will be left, Office will be removed and Auditing added for the location.
        /// </summary>
        public List<WcfEventLog> UpdateAuditTypesForLocation(int locationId, int[] auditTypeIds)
        {
            // Each branch below assigns this before the return, so the method always returns a
            // list, never null.
            List<WcfEventLog> changes;

            // Create temporary tables for the changes
            using (DataTable dttempAuditTypes = new DataTable())
            {
                // One-column table of the wanted audit type ids; any duplicates in auditTypeIds
                // are copied as they are.
                dttempAuditTypes.Columns.Add("AuditTypeID", typeof(int));

                for (int i = 0; i < auditTypeIds.Length; i++)
                {
                    dttempAuditTypes.Rows.Add(new object[] { auditTypeIds[i] });
                }

                // Creates both temporary tables with DalFactory's prefix. TempAuditTypes holds the
                // wanted ids; TempLog gets one row per MERGE action, holding the action name and
                // the affected audit type id.
                using (DbCommand deleteCommand = DalFactory.GetDbCommand(
                @"" + DalFactory.CREATE_TEMP_TABLE + @"TempAuditTypes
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
                    deleteCommand.ExecuteNonQuery();
                }
                // The bulk copy targets the table created just above, so it must run after the
                // create command.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes", dttempAuditTypes);
            }
            try
            {
            // The LEFT JOIN with AuditTypes.ID IS NULL picks ids that have no audit type. For
            // example, wanted {3, 99} with no audit type 99 leaves {3}, so the MERGE below never
            // inserts a pair that points at a missing audit type. This step runs only in
            // no-logging mode.
            if (mSuppressLogs) // Remove not existing audit types to avoid constraint errors
            {
                using (DbCommand deleteCommand = DalFactory.GetDbCommand(
                @"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes WHERE AuditTypeID IN
                (SELECT temp.AuditTypeID FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempAuditTypes AS temp
                    LEFT JOIN AuditTypes ON temp.AuditTypeID = AuditTypes.ID WHERE AuditTypes.ID IS NULL)",
                    mDbConnection))
                {
                    deleteCommand.ExecuteNonQuery();
                }
            }


            if (DalFactory.SupportsMerge)
            {
                int count;
                // Compares this location's rows with the wanted ids. A wanted id with no row is
                // inserted, and a row of this location whose id is not wanted is deleted; matching
                // rows stay. The extra LocationID test on NOT MATCHED BY SOURCE limits deletion to
                // this location, so other locations' rows are never removed. Example: existing {1,
                // 2}, wanted {2, 3} inserts 3, deletes 1, and writes (INSERT, 3) and (DELETE, 1)
                // to TempLog. COALESCE takes the id from INSERTED or DELETED, whichever is set.
                using (DbCommand command = DalFactory.GetDbCommand(
                @"
                MERGE AuditTypes_Locations AS al
                USING
                (SELECT AuditTypeID FROM #TempAuditTypes) AS Source
                    ON (al.AuditTypeID = Source.AuditTypeID AND al.LocationID = @locationID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, LocationID)
                    VALUES (Source.AuditTypeID, @locationID)
                    WHEN NOT MATCHED BY SOURCE AND al.LocationID = @locationID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.AuditTypeID, DELETED.AuditTypeID) AuditTypeID
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId));
                    // ExecuteNonQuery returns the rows the MERGE affected, here inserts plus
                    // deletes (2 in the example above); it is used only as the starting capacity
                    // of the list.
                    count = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    // One parent id is looked up for the whole call, and every log row below
                    // shares it.
                    int parentLocationId = new LocationTreeDb(mDbConnection).GetParentLocationLoggingForLocationId(locationId);
                    changes = new List<WcfEventLog>(count);
                    // Writes one EventLog row per TempLog row. 'INSERT' maps to the added action
                    // and anything else to the deleted action. Data is the audit type's name from
                    // the inner join, so a TempLog id with no AuditTypes row gets no log entry.
                    // OUTPUT INSERTED.* sends the new rows back, so they can be read as
                    // WcfEventLog objects in the same round trip.
                    using (DbCommand command = DalFactory.GetDbCommand(
                        @"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        LocationSourceID,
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
                        @locationId,
                        @parentSourceId,
                        @responsibleEmployeeId,
                        @dataType,
                        temp.AuditTypeId,
                        at.Name
                    FROM #TempLog temp
                    INNER JOIN AuditTypes at ON at.ID = temp.AuditTypeId", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int, parentLocationId));
                        // Adds the time, employee, action id and data type parameters that the SQL
                        // above uses.
                        AddLoggingParameters(command);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Columns come from INSERTED.*, so they follow the EventLog
                                // table's own layout.
                                changes.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // No logging, so nothing is returned even though links may have changed.
                    changes = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // Without MERGE support, logging is not available, so a logging instance stops
                // here; the finally block still drops both temporary tables.
                if (!mSuppressLogs)
                    throw new NotImplementedException();

                // Two statements replace the MERGE. The first inserts wanted ids that this
                // location does not yet have. The second deletes this location's rows whose id is
                // not in the temporary table. The order does not change the final set: the delete
                // only removes ids that are not wanted, and every id just inserted is wanted.
                using (DbCommand updateCommand = DalFactory.GetDbCommand(
                    @"INSERT INTO AuditTypes_Locations (AuditTypeID, LocationID)
                        SELECT AuditTypeID, @locationID FROM TempAuditTypes
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_Locations
                            WHERE AuditTypes_Locations.AuditTypeID = TempAuditTypes.AuditTypeID
                                AND AuditTypes_Locations.LocationID = @locationID);

                    DELETE FROM AuditTypes_Locations
                        WHERE LocationID = @locationID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempAuditTypes
                                WHERE AuditTypes_Locations.AuditTypeID = TempAuditTypes.AuditTypeID
                                    AND AuditTypes_Locations.LocationID = @locationID);", mDbConnection))
                {
                    updateCommand.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationId));
                    updateCommand.ExecuteNonQuery();
                }
                changes = new List<WcfEventLog>(0);
            }
            }
            finally
            {
            // Both temp tables are created at the start of every call, including the fallback
            // where TempLog stays empty. They must be dropped here so the next call on this
            // connection can create them again. This drop also runs if an exception is thrown
            // earlier.
            using (DbCommand dropCommand = DalFactory.GetDbCommand(
                "DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempAuditTypes;", mDbConnection))
            {
                dropCommand.ExecuteNonQuery();
            }
            }
            // Holds the EventLog rows written during this call in the order the reader returned
            // them, or an empty list when nothing was logged.
            return changes;
        }

        /// <summary>
        /// Updates the locations list for the audit type to match the locations list.
        /// </summary>
        /// <param name="auditTypeID"></param>
        /// <param name="locationIds"></param>
        public List<WcfEventLog> UpdateLocationsForAuditType(int auditTypeID, int[] locationIds)
        {
            // Same flow as UpdateAuditTypesForLocation with the roles swapped: the audit type is
            // fixed, and its set of locations is brought in line with locationIds.
            List<WcfEventLog> changes;

            // Create temporary tables for the changes
            using (DataTable dttemplocations = new DataTable())
            {
                // One-column table of the wanted location ids, copied in array order, duplicates
                // included.
                dttemplocations.Columns.Add("LocationID", typeof(int));

                for (int i = 0; i < locationIds.Length; i++)
                {
                    dttemplocations.Rows.Add(new object[] { locationIds[i] });
                }

                // Creates TempLocations for the wanted ids and a TempLog that records, per MERGE
                // action, the action name and the affected location id.
                using (DbCommand deleteCommand = DalFactory.GetDbCommand(
                @"" + DalFactory.CREATE_TEMP_TABLE + @"TempLocations
                (
                    LocationID   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change    nvarchar(10),
                    LocationID   int
                );",
                    mDbConnection))
                {
                    deleteCommand.ExecuteNonQuery();
                }

                // Must follow the create command, because it fills the TempLocations table created
                // there.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempLocations", dttemplocations);
            }

            // In this method, location ids are merged as given, in both modes; no step filters
            // them before the MERGE.
            if (DalFactory.SupportsMerge)
            {
                int count;
                // A wanted location with no row for this audit type is inserted, and a row of this
                // audit type whose location is not wanted is deleted. The AuditTypeID test keeps
                // other audit types' rows untouched. Example: the audit type is at {5, 6} and
                // locationIds is {6, 8}: 8 is inserted, 5 deleted, and TempLog gets (INSERT, 8)
                // and (DELETE, 5).
                using (DbCommand command = DalFactory.GetDbCommand(
                    @"MERGE AuditTypes_Locations AS al
                USING
                (SELECT LocationID FROM #TempLocations) AS Source
                    ON (al.LocationID = Source.LocationID AND al.AuditTypeID = @auditTypeID)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (AuditTypeID, LocationID)
                    VALUES (@auditTypeID, Source.LocationID)
                    WHEN NOT MATCHED BY SOURCE AND al.AuditTypeID = @auditTypeID THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.LocationID, DELETED.LocationID) LocationID
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                    // Rows affected by the MERGE; used only as the capacity of the change list.
                    count = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    changes = new List<WcfEventLog>(count);
                    // The name is read once, because every log row in this call records the same
                    // audit type.
                    string auditName = new WcfAuditTypeGetter(mDbConnection).GetByPrimaryKey(auditTypeID).Name;
                    // Each log row uses the changed location as LocationSourceID. ParentSourceID
                    // is the location itself when its Locations row matches the filter from
                    // GenerateNonMoveableLocationTypesSqlFilter; otherwise it is the Depth 1
                    // closure ancestor. The LEFT JOIN keeps locations that have no Depth 1 row,
                    // whose ancestor is then NULL. The inner join with Locations drops TempLog ids
                    // that have no Locations row.
                    using (DbCommand command = DalFactory.GetDbCommand(
                        @"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        LocationSourceID,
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
                        temp.LocationId,
                        CASE
                            WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
                            ELSE tree.Ancestor
                        END,
                        @responsibleEmployeeId,
                        @dataType,
                        @auditTypeID,
                        @auditName
                    FROM #TempLog temp
                    INNER JOIN Locations loc ON loc.Id = temp.LocationId
                    LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                        command.Parameters.Add(DalFactory.GetDbParameter("@auditName", SqlDbType.NVarChar, auditName));
                        // Adds the shared time, employee, action id and data type parameters after
                        // the audit-type-specific ones.
                        AddLoggingParameters(command);
                        using (DbDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                changes.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
                        }
                    }
                }
                else
                {
                    // No logging, so an empty list is returned whatever the MERGE changed.
                    changes = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // Without MERGE support, logging is not available, so a logging instance throws
                // before the link table is touched.
                if (!mSuppressLogs)
                    throw new NotImplementedException();

                // First inserts wanted locations that this audit type does not have, then deletes
                // this audit type's rows for locations that are not wanted. The result is the same
                // set the MERGE would give, without any change records.
                using (DbCommand updateCommand = DalFactory.GetDbCommand(
                    @"INSERT INTO AuditTypes_Locations (AuditTypeID, LocationID)
                        SELECT @auditTypeID, LocationID FROM TempLocations
                        WHERE NOT EXISTS (
                            SELECT 1 FROM AuditTypes_Locations
                            WHERE AuditTypes_Locations.LocationID = TempLocations.LocationID
                                AND AuditTypes_Locations.AuditTypeID = @auditTypeID);

                    DELETE FROM AuditTypes_Locations
                        WHERE AuditTypeID = @auditTypeID
                            AND NOT EXISTS (
                                SELECT 1 FROM TempLocations
                                WHERE AuditTypes_Locations.LocationID = TempLocations.LocationID
                                    AND AuditTypes_Locations.AuditTypeID = @auditTypeID);", mDbConnection))
                {
                    updateCommand.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));
                    updateCommand.ExecuteNonQuery();
                }
                changes = new List<WcfEventLog>(0);
            }

            // Drops both temporary tables so a later Update call on this connection can create
            // them again under the same names.
            using (DbCommand dropCommand = DalFactory.GetDbCommand(
                "DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempLocations;", mDbConnection))
            {
                dropCommand.ExecuteNonQuery();
            }
            return changes;
        }


        /// <summary>
        /// Returns a list of all the AuditTypes_Locations relations in the database
        /// </summary>
        /// <returns></returns>
        public List<WcfIdRelation> GetListOfAll()
        {
            // Reads every pair, with no filter or order; the list is empty if the table is empty.
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT AuditTypeID, LocationID FROM AuditTypes_Locations", mDbConnection))
            {
                List<WcfIdRelation> auditTypesLocations = new List<WcfIdRelation>();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        auditTypesLocations.Add(new WcfIdRelation()
                        {
                            Id1 = Convert.ToInt32(reader[0]),
                            Id2 = Convert.ToInt32(reader[1])
                        });
                    }
                }

                return auditTypesLocations;
            }
        }


        /// <summary>
        /// Returns the locations which are associated with the given audit type
        /// </summary>
        /// <param name="auditTypeID"></param>
        /// <returns></returns>
        public List<int> GetLocationsForAuditType(int auditTypeID)
        {
            // Returns this audit type's locations in the order the database gives them; an unknown
            // id gives an empty list.
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT LocationID FROM AuditTypes_Locations WHERE AuditTypeID = @auditTypeID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@auditTypeID", SqlDbType.Int, auditTypeID));

                List<int> locations = new List<int>();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        locations.Add(Convert.ToInt32(reader[0]));
                    }
                }
                return locations;
            }
        }

        /// <summary>
        /// Returns the audit types which are directly associated with given location (don't include parents auditTypes)
        /// </summary>
        /// <param name="locationID"></param>
        /// <returns></returns>
        public List<int> GetAuditTypesForLocation_Direct(int locationID)
        {
            // Reads only rows stored for this exact location; ancestors are not joined in, unlike
            // the two methods below.
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT AuditTypeID FROM AuditTypes_Locations WHERE LocationID = @locationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationID", SqlDbType.Int, locationID));

                List<int> auditTypes = new List<int>();

                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        auditTypes.Add(Convert.ToInt32(reader[0]));
                    }
                }
                return auditTypes;
            }
        }

        /// <summary>
        /// Returns the audit type IDs and Names which are associated with the given location's parent
        /// </summary>
        /// <param name="locationId"></param>
        /// <returns></returns>
        public List<NameId> GetAuditTypeIdsForLocation_Inherited(int locationId)
        {
            // The closure rows with this location as Descendant and Depth not 0 give every
            // ancestor. Each audit type linked to an ancestor appears once per linking ancestor,
            // since there is no DISTINCT. Rows run from the farthest ancestor (largest Depth) to
            // the nearest. Example: location 7 with parent 4 at Depth 1 and root 1 at Depth 2
            // returns root 1's audit types first, then those of 4.
            using (DbCommand command = DalFactory.GetDbCommand(
                @" SELECT AuditTypeID, loc.Name as Name
                    FROM AuditTypes_Locations
                    INNER JOIN Locations as loc on loc.ID = LocationId
                    INNER JOIN LocationsClosure as lc ON lc.Ancestor = LocationID
                    WHERE lc.Descendant = @locationId AND lc.Depth <> 0
                    ORDER BY lc.Depth DESC", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<NameId> names = new List<NameId>();

                    while (reader.Read())
                    {
                        // Name comes from loc.Name, so each entry pairs an audit type id with the
                        // name of the location that assigns it, not the audit type's name.
                        names.Add(new NameId(Convert.ToInt32(reader["AuditTypeID"]),
                                             Convert.ToString(reader["Name"])));
                    }
                    return names;
                }
            }
        }

        /// <summary>
        /// Returns the audit type IDs and Names which are associated with the given location 
        /// (includes the inherited audit types):
        ///     Uses locationClosure to find inherited audit types
        /// </summary>
        public List<NameId> GetAuditTypeIdsForLocation_All(int locationId)
        {
            // Same as the query above but without the Depth filter, so closure rows at Depth 0 are
            // also included; they sort after every ancestor because of the descending order.
            using (DbCommand command = DalFactory.GetDbCommand(
                @" SELECT AuditTypeID, loc.Name as Name
                    FROM AuditTypes_Locations
                    INNER JOIN Locations as loc on loc.ID = LocationId
                    INNER JOIN LocationsClosure as lc ON lc.Ancestor = LocationID
                    WHERE lc.Descendant = @locationId
                    ORDER BY lc.Depth DESC", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<NameId> names = new List<NameId>();

                    while (reader.Read())
                    {
                        names.Add(new NameId(Convert.ToInt32(reader["AuditTypeID"]),
                                             Convert.ToString(reader["Name"])));
                    }
                    return names;
                }
            }
        }

        #region Helpers

        /// <summary>
        /// Binds the parameters both EventLog inserts share, taken from the fields the logging
        /// constructor sets. It must be called before those commands run, and each caller adds its
        /// own location or audit type parameters separately.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, mResponsibleEmployeeId));
            // These two ids are what the CASE in each EventLog insert chooses between, according
            // to the Change value recorded in TempLog.
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)LogActions.AuditTypeLocationAdded));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, (int)LogActions.AuditTypeLocationDeleted));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.AuditType));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, ToolControlSystem.EventLog.EventLog.CHANGE_SYMBOL));
        }

        #endregion
    }
}
