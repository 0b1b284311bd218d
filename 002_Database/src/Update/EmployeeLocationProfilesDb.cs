/*
 * Reads and rewrites the Employees_Locations_Profiles table, where each row gives one employee one
 * profile at one location, through a single shared DbConnection. Rows are added one at a time or
 * in bulk. The two Update methods replace the whole set of profiles for one location or for one
 * employee: they stage the new pairs in a temporary table, merge that into the main table, and,
 * when logging is on, write one EventLog row per change and return those rows. The constructor
 * used decides whether logging is on. The read methods return plain pairs or build picker objects,
 * folding several query rows per location or employee into one object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Every member runs its commands on mDbConnection; this class never opens, closes or disposes
    /// that connection.
    /// </summary>
    public class EmployeeLocationProfilesDb : IDbUpdater<WcfProfileToLocation>, IDbUpdaterBulk<WcfProfileToLocation>
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// True only for the connection-only constructor. When true, both Update methods return an
        /// empty list and write no EventLog rows, and UpdateEmployeeProfilesForLocation also drops
        /// staged employees that have no Employees row. When false, the non-MERGE path throws.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Written into EventLog.EmployeeId as the person making the change. It is -1 when logs are
        /// suppressed, but it is only read while logging is on.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at default(DateTime) by the connection-only constructor. AddLoggingParameters is
        /// the only reader, and it runs only while logging is on.
        /// </summary>
        private readonly DateTime mLogTime;

        /// <summary>
        /// Gives a silent instance with no event logging, for callers that have no acting employee
        /// or event time.
        /// </summary>
        public EmployeeLocationProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Gives a logging instance that takes its connection, acting employee and event time from
        /// logInformation, which must not be null because it is dereferenced at once.
        /// </summary>
        public EmployeeLocationProfilesDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Inserts exactly one row and maps OwnerID to EmployeeId. There is no duplicate check, so
        /// any key or constraint error raised by the database surfaces as an exception from
        /// ExecuteNonQuery.
        /// </summary>
        public void Add(WcfProfileToLocation locationProfile)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO Employees_Locations_Profiles
            (EmployeeId, LocationId, ProfileId)
            VALUES
            (@employeeId, @locationId, @profileId)",
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, locationProfile.OwnerID));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationProfile.LocationID));
                command.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int, locationProfile.ProfileID));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Copies every item into an in-memory DataTable and writes the whole table in one
        /// DalFactory.BulkInsert call. An empty list produces an empty table, and a null list
        /// throws when Count is read.
        /// </summary>
        public void Add(List<WcfProfileToLocation> profiles)
        {
            using (DataTable table = new DataTable())
            {
                // The columns are named after the target table's columns, and each row below fills
                // them in the same order.
                table.Columns.Add("EmployeeId", typeof(int));
                table.Columns.Add("LocationId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                for (int i = 0; i < profiles.Count; i++)
                {
                    table.Rows.Add(new object[] { profiles[i].OwnerID, profiles[i].LocationID, profiles[i].ProfileID });
                }

                // This is a single bulk write, so nothing is logged and the profile pairs are not
                // checked against any existing rows.
                DalFactory.BulkInsert(mDbConnection, "Employees_Locations_Profiles", table);
            }
        }


        /// <summary>
        /// Update profiles for all employees at a single location
        /// </summary>
        /// <param name="locationId">Id of location to update</param>
        /// <param name="profiles">Updated employee/profile pairs for this location</param>
        public List<WcfEventLog> UpdateEmployeeProfilesForLocation(int locationId, WcfProfileRelation[] profiles)
        {
            // Each branch below assigns this list. It stays empty whenever logs are suppressed or
            // MERGE is unavailable.
            List<WcfEventLog> eventLogs;

            //Load new profiles into a temporary table, to be used for changes to main table and logging
            using (DataTable table = new DataTable())
            {
                // In this method a WcfProfileRelation's TargetID is an employee id, so the staging
                // rows are (employee, profile) pairs for the one location.
                table.Columns.Add("EmployeeId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                // A null profiles array throws here, before any temporary table exists. An empty
                // array stages nothing, so the merge removes every row at the location.
                for (int i = 0; i < profiles.Length; i++)
                {
                    table.Rows.Add(new object[] { profiles[i].TargetID, profiles[i].ProfileID });
                }

                // Two temporary tables are created: one stages the requested pairs, and TempLog
                // receives the MERGE OUTPUT as (employee, old profile, new profile). Both must
                // exist before the bulk insert and the MERGE, and both are dropped at the end of
                // the method.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempEmployeesLocations
                (
                    EmployeeId      int,
                    ProfileId       int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    EmployeeId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                // This bulk insert must follow the CREATE above, because it targets the prefixed
                // staging table name that the CREATE produced.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempEmployeesLocations", table);
            }

            //Remove any employees that we are uploading from "global" view that are not real employees
            if(mSuppressLogs)
                using (DbCommand command = DalFactory.GetDbCommand(@"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations WHERE EmployeeId IN
                (SELECT temp.EmployeeId FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations AS temp
                    LEFT JOIN Employees ON temp.EmployeeId = Employees.Id WHERE Employees.Id IS NULL)", mDbConnection))
                {
                    // The LEFT JOIN with Employees.Id IS NULL picks staged ids that have no
                    // Employees row. For example, if the staged ids are 5 and 7 and only 5 exists
                    // in Employees, then 7 is deleted here and never reaches the main table.
                    command.ExecuteNonQuery();
                }

            // The MERGE path below changes only rows that differ and can log them. The other path
            // rewrites every row for the location and never logs.
            if (DalFactory.SupportsMerge)
            {
                // Holds the number of rows the MERGE affected. It is used only as the starting
                // capacity of the event log list.
                int count;

                // Matches existing rows on employee within this location. It updates rows whose
                // profile differs, inserts staged pairs that have no row, and deletes this
                // location's rows that are absent from staging; rows at other locations are
                // untouched and unchanged rows are not logged. For example, existing (5,P1),(6,P2)
                // against staged (5,P3),(7,P1) gives TempLog rows (5,P1,P3), (7,null,P1) and
                // (6,P2,null).
                using (DbCommand command = DalFactory.GetDbCommand(@"
                MERGE Employees_Locations_Profiles AS elp
                USING
                (SELECT EmployeeId, ProfileId FROM #TempEmployeesLocations) AS Source
                    ON (elp.EmployeeId = Source.EmployeeId AND elp.LocationId = @locationId)
                    WHEN MATCHED AND elp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, LocationId, ProfileId)
                    VALUES (Source.EmployeeId, @locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND elp.locationId = @locationId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.EmployeeId, DELETED.EmployeeId) EmployeeId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;", mDbConnection))
                {
                    // @locationId keys the ON clause, the insert values and the delete filter, so
                    // every change is confined to this one location.
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                    count = command.ExecuteNonQuery();
                }
                
                if (!mSuppressLogs)
                {
                    // One lookup serves every log row, because all the changes happen at the same
                    // location and therefore share the same ParentSourceID.
                    int parentLocationSourceId = new LocationTreeDb(mDbConnection).GetParentLocationLoggingForLocationId(locationId);
                    eventLogs = new List<WcfEventLog>(count);

                    // Writes one EventLog row per TempLog row. OUTPUT INSERTED.* streams the new
                    // rows back, so no second query is needed. The INNER JOIN to Employees skips
                    // log rows for employees with no Employees row. Data joins the old and new
                    // profile names with the change symbol, using '{}' for a missing side; an
                    // insert of Admin gives '{}', then the symbol, then 'Admin'. ParentAffEmpId is
                    // the affected employee's home location.
                    using (var command = DalFactory.GetDbCommand(@"
                INSERT INTO EventLog (
                    EventTime,
                    ActionId,
                    LocationSourceID,
                    EmployeeId,
                    AffectedEmployeeId,
                    ParentAffEmpId,
                    ParentSourceID,
                    DataType,
                    DataIdWas,
                    DataIdIs,
                    Data)
                OUTPUT
                    INSERTED.*
                SELECT
                    @time,
                    @changeActionId,
                    @locationId,
                    @employeeId,
                    temp.EmployeeId,
                    emp.HomeLocationId,
                    @parentSourceId,
                    @dataType,
                    temp.OldProfileId,
                    temp.NewProfileId,
                    ISNULL(OldProfile.Name, '{}') + @changeSymbol + ISNULL(NewProfile.Name, '{}')
                FROM #TempLog temp
                LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                INNER JOIN Employees emp ON emp.Id = temp.EmployeeId
            ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceId", SqlDbType.Int,
                            parentLocationSourceId));
                        // Supplies @time, @employeeId (the acting employee, not the affected one),
                        // @changeActionId, @dataType and @changeSymbol, all of which the SQL above
                        // refers to.
                        AddLoggingParameters(command);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row returned by OUTPUT becomes one WcfEventLog, so the list
                                // holds only changes that were logged.
                                eventLogs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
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
                // The throw comes before the main table is touched, so a logging instance never
                // reaches the unlogged rewrite below.
                if (!mSuppressLogs)
                    throw new NotImplementedException(); //For upgrade path only
                    
                eventLogs = new List<WcfEventLog>(0);

                // Deletes every row at the location and then inserts all staged pairs. Unlike the
                // MERGE, unchanged rows are also deleted and re-inserted, and TempLog stays empty.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                    DELETE FROM Employees_Locations_Profiles WHERE LocationId = @locationId;

                    INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId)
                        SELECT EmployeeId, @locationId, ProfileId FROM TempEmployeesLocations;
                ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                    command.ExecuteNonQuery();
                }
            }

            //Delete the temporary tables
            using (DbCommand command = DalFactory.GetDbCommand(@"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations;
                ", mDbConnection))
            {
                // Both paths reach this point with both tables created earlier, so the two DROP
                // statements run after either branch.
                command.ExecuteNonQuery();
            }

            return eventLogs;
        }

        /// <summary>
        /// Update location profiles for a single employee
        /// </summary>
        /// <param name="employeeId">Id of employee to update</param>
        /// <param name="profiles">New location/profile pairs for this employee</param>
        public List<WcfEventLog> UpdateLocationProfilesForEmployee(int employeeId, List<WcfProfileRelation> profiles)
        {
            // Each branch below assigns this list. It stays empty whenever logs are suppressed or
            // MERGE is unavailable.
            List<WcfEventLog> eventLogs;

            //Load new profiles into a temporary table, to be used for changes to main table and logging
            using (DataTable table = new DataTable())
            {
                // In this method TargetID is a location id, so the staging rows are (location,
                // profile) pairs for the one employee.
                table.Columns.Add("LocationId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                // A null list throws here, before any temporary table exists. An empty list stages
                // nothing, so the merge removes all of the employee's rows.
                for (int i = 0; i < profiles.Count; i++)
                {
                    table.Rows.Add(new object[] { profiles[i].TargetID, profiles[i].ProfileID });
                }

                // The same two-table layout as the per-location update, but keyed on LocationId,
                // so TempLog records (location, old profile, new profile).
                using (DbCommand command = DalFactory.GetDbCommand(@"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempEmployeesLocations
                (
                    LocationId      int,
                    ProfileId       int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    LocationId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                // Unlike the per-location update, no step removes staged ids that are missing from
                // the referenced table, so the locations go to the MERGE exactly as given.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempEmployeesLocations", table);
            }

            if (DalFactory.SupportsMerge)
            {
                int count;

                // The mirror image of the per-location MERGE. Rows are matched on location for
                // this one employee, the delete is limited to that employee's rows, and other
                // employees are untouched. For example, existing (L1,P1),(L2,P2) against staged
                // (L1,P1),(L3,P4) leaves L1 alone, inserts L3 and deletes L2, giving TempLog rows
                // (L3,null,P4) and (L2,P2,null).
                using (DbCommand command = DalFactory.GetDbCommand(@"
                MERGE Employees_Locations_Profiles AS elp
                USING
                (SELECT LocationId, ProfileId FROM #TempEmployeesLocations) AS Source
                    ON (elp.LocationId = Source.LocationId AND elp.EmployeeId = @employeeId)
                    WHEN MATCHED AND elp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, LocationId, ProfileId)
                    VALUES (@employeeId, Source.locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND elp.EmployeeId = @employeeId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.LocationId, DELETED.LocationId) LocationId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                    // The count serves only as the capacity hint for the event log list.
                    count = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    // The count of affected rows is only a capacity guess; the real number of
                    // entries comes from the rows that OUTPUT returns.
                    eventLogs = new List<WcfEventLog>(count);
                    // The log stores the affected employee's home location as ParentAffEmpId.
                    // GetById must return a row, or this line fails after the MERGE has already
                    // committed its changes to the connection.
                    int employeeHomeLocationId = new EmployeeDb(mDbConnection, true).GetById(employeeId).HomeLocationId;

                    // Writes one log row per changed location. The INNER JOIN to Locations skips
                    // locations that have no Locations row. ParentSourceID is the location itself
                    // when the non-moveable type filter matches it; otherwise it is the direct
                    // parent from LocationsClosure at depth 1, and NULL when no such row exists.
                    // For example, location 12 under parent 4 that fails the filter gives 4.
                    // Missing profile names show as '()'.
                    using (var command = DalFactory.GetDbCommand(@"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        LocationSourceID,
                        EmployeeId,
                        AffectedEmployeeId,
                        ParentSourceID,
                        ParentAffEmpId,
                        DataType,
                        DataIdWas,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        @changeActionId,
                        temp.locationId,
                        @employeeId,
                        @affectedEmployeeId,
                        CASE
                            WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
                            ELSE tree.Ancestor
                        END,
                        @employeeHomeLocationId,
                        @dataType,
                        temp.OldProfileId,
                        temp.NewProfileId,
                        ISNULL(OldProfile.Name, '()') + @changeSymbol + ISNULL(NewProfile.Name, '()')
                    FROM #TempLog temp
                    LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                    LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                    INNER JOIN Locations loc ON loc.Id = temp.LocationId
                    LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1
                ", mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@affectedEmployeeId", SqlDbType.Int,
                            employeeId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@employeeHomeLocationId", SqlDbType.Int,
                            employeeHomeLocationId));
                        // Here @employeeId is the acting employee, while @affectedEmployeeId
                        // carries the employee whose profiles were changed.
                        AddLoggingParameters(command);

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row returned by OUTPUT becomes one WcfEventLog.
                                eventLogs.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                            }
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
                // The throw comes before the main table is touched, as it does in the per-location
                // update.
                if (!mSuppressLogs)
                    throw new NotImplementedException(); //For upgrade path only

                eventLogs = new List<WcfEventLog>(0);

                // Deletes every row for the employee and re-inserts all staged pairs, so unchanged
                // pairs are rewritten as well and nothing is logged.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                    DELETE FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId;

                    INSERT INTO Employees_Locations_Profiles (EmployeeId, LocationId, ProfileId)
                        SELECT @employeeId, LocationId, ProfileId FROM TempEmployeesLocations;
                ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                    command.ExecuteNonQuery();
                }
            }

            //Delete the temporary tables
            using (DbCommand command = DalFactory.GetDbCommand(@"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployeesLocations;
                ", mDbConnection))
            {
                // Both tables exist on either path, so both DROP statements apply.
                command.ExecuteNonQuery();
            }

            return eventLogs;
        }

        /// <summary>
        /// Reads the whole table with no filter and maps each row through ExtractFromDataReader. It
        /// returns an empty list when the table has no rows.
        /// </summary>
        public List<WcfProfileToLocation> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT * FROM Employees_Locations_Profiles", mDbConnection))
            {
                List<WcfProfileToLocation> retList = new List<WcfProfileToLocation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        retList.Add(ExtractFromDataReader(dr));
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// Get profiles per employee for a single location
        /// </summary>
        /// <param name="locationId">Id of desired location</param>
        public List<WcfProfileRelation> GetEmployeeProfilesForLocation(int locationId)
        {
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    "SELECT * FROM Employees_Locations_Profiles WHERE LocationId = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                List<WcfProfileRelation> retList = new List<WcfProfileRelation>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // TargetID is set to the employee id, which is the same shape
                        // UpdateEmployeeProfilesForLocation expects, so this result can be edited
                        // and passed back to it.
                        retList.Add(new WcfProfileRelation()
                        {
                            TargetID = Convert.ToInt32(dr["EmployeeId"]),
                            ProfileID = Convert.ToInt32(dr["ProfileId"])
                        });
                    }
                }

                return retList;
            }
        }

        /// <summary>
        /// Get profiles per location for a single employee
        /// </summary>
        /// <param name="employeeId">Id of desired employee</param>
        public List<WcfProfileRelation> GetLocationProfilesForEmployee(int employeeId)
        {
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    "SELECT * FROM Employees_Locations_Profiles WHERE EmployeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                List<WcfProfileRelation> retList = new List<WcfProfileRelation>();

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // TargetID is set to the location id, matching the input shape of
                        // UpdateLocationProfilesForEmployee.
                        retList.Add(new WcfProfileRelation
                        {
                            TargetID = Convert.ToInt32(dr["LocationId"]),
                            ProfileID = Convert.ToInt32(dr["ProfileId"])
                        });
                    }
                }

                return retList;
            }
        }

        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeActionId", SqlDbType.Int, 36888));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, 9));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, ToolControlSystem.EventLog.EventLog.CHANGE_SYMBOL));
        }

        /// <summary>
        /// Reads the table's three columns by name, so renaming a column breaks this mapping. A
        /// NULL in any of the three makes Convert.ToInt32 throw.
        /// </summary>
        private static WcfProfileToLocation ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfProfileToLocation()
            {
                OwnerID = Convert.ToInt32(dr["EmployeeId"]),
                LocationID = Convert.ToInt32(dr["LocationId"]),
                ProfileID = Convert.ToInt32(dr["ProfileId"])
            };
        }

        /// <summary>
        /// Returns one picker per active location, whether or not the employee holds a profile
        /// there. The LEFT JOIN leaves the profile columns NULL where the employee has no direct
        /// profile, and COALESCE turns them into -1 and 'NoAccess'.
        /// </summary>
        public List<ObjectProfilePicker> GetLocationsWithProfilesForEmployee(int employeeId, Action callback)
        {
            using (DbCommand command =
                DalFactory.GetDbCommand(
                @"SELECT loc.Id, loc.Name, COALESCE(temp.ProfileId,-1) AS Pid, COALESCE(temp.Name, 'NoAccess') AS PName FROM Locations loc
LEFT JOIN
(SELECT LocationId, ProfileId, p.Name FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
WHERE elp.EmployeeId = @employeeId) temp
ON temp.LocationId = loc.ID
WHERE loc.Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                List<ObjectProfilePicker> retList = new List<ObjectProfilePicker>();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The location id is passed both as the picker's id and in the third
                        // argument. Every picker shares the same callback and links to the
                        // locations tab.
                        retList.Add(new ObjectProfilePicker(Convert.ToInt32(reader[0]),
                    Convert.ToString(reader[1]),
                    Convert.ToInt32(reader[0]),
                    new NameId(Convert.ToInt32(reader[2]), Convert.ToString(reader[3])), callback, HotLinkTargetTypes.LocationsTab));
                    }
                }

                return retList;
            }
        }

      

        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForEmployee(int treeEmployeeId, int viewEmployeeId, Action isChangedCallback = null)
        {
            // {0}, {3}, {5} and {6} are the root location id. {1} is a subquery listing, for each
            // location, the profiles the viewing employee can grant through ProfilesGranting from
            // the profiles they hold at that location or its ancestors, directly or through
            // groups. {2} supplies IsVisible for the AdministerProfiles permission, and {4}
            // excludes work locations. The first half gives one row per location and grantable
            // profile; the second gives one row per inherited profile and leaves the location
            // columns NULL.
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    string.Format(@"
/* Pull location info, elp selected profile, grantable profiles, visibility
   Include null placeholder columns for inherited profiles, pulled in with UNION ALL below
*/
SELECT
   tree.Descendant AS LocationID
  ,tree.Ancestor AS ParentID
  ,loc.Name AS LocationName
  ,loc.LocationType AS LocationType
  ,COALESCE(temp.ProfileId,-1) AS ElpSelectedProfileid
  ,COALESCE(temp.Name, '') AS ElpSelectedProfileName
  ,grantableProfiles.Id AS GrantId
  ,grantableProfiles.Name AS GrantName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsLocationVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
  ,depthTree.Depth AS Depth
FROM LocationsClosure tree
  INNER JOIN Locations AS loc ON loc.Id = tree.Descendant
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {0}
  LEFT JOIN Devices AS dev ON loc.Id = dev.InventoryLocationId
  LEFT JOIN
    (
	/* Gets the direct assigned profile for an employee at a location */
	SELECT
	  LocationId
	  ,ProfileId
	  ,p.Name
	FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
    WHERE elp.EmployeeId = @targetEmployeeId
    ) temp ON temp.LocationId = loc.ID

  /* Gets all grantable profiles for each location */
  LEFT JOIN {1} AS heldProfiles

  /* Get grantable profiles based on effective profiles held by viewing employee */
  LEFT JOIN ProfilesGranting PG ON pg.GrantingProfileId = heldProfiles.ID
) GRANTABLE_IDS
  ON GRANTABLE_IDS.LocationId = tree.Descendant

  /* Join grantable profile ids back to profile table to get display names */
  LEFT JOIN Profiles AS grantableProfiles ON grantableProfiles.ID = GRANTABLE_IDS.TargetProfileId

  LEFT JOIN {2}
    viewPermission ON viewPermission.Descendant = tree.Descendant

/* Only care about direct paths, add descendant = 1 to include root node */
WHERE (tree.Depth = 1 OR tree.Descendant = {3}) AND loc.LocationType <> {4} AND loc.Deactivated = 0

UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   tree.Descendant
  ,tree.Ancestor
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int)
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
  ,depthTree.Depth
FROM LocationsClosure tree
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {5}
  INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors */
  SELECT
	 tree.Descendant
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = elp.LocationId
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND elp.EmployeeId = @targetEmployeeId

  UNION

  /* Get inherited profiles from groups  */
  SELECT
    tree.Descendant
	,P.Id
	,P.Name
	,G.Id
	,G.Name
	,1
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	INNER JOIN Groups G ON eg.GroupId = G.Id
	INNER JOIN Profiles p ON p.ID = glp.ProfileId
  WHERE eg.EmployeeId = @targetEmployeeId
  ) inherited ON inherited.Descendant = tree.Descendant
  WHERE (tree.Depth = 1 OR tree.Descendant = {6})

ORDER BY Depth, ParentID, LocationID", ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, @"
(SELECT DISTINCT
   Descendant AS LocationId
  ,pg.TargetProfileId
  FROM
  (  SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
       INNER JOIN Profiles P ON elp.ProfileId = P.ID
      WHERE elp.EmployeeId = @viewingEmployeeId
     UNION
     SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
       INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       INNER JOIN Profiles p ON p.ID = glp.ProfileId
     WHERE eg.EmployeeId = @viewingEmployeeId)", QueryStrings.PermissionSubQuery(Permissions.AdministerProfiles), 
	                        ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, (int)LocationTypes.WorkLocation, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID
                    ), mDbConnection))
            {
                // @targetEmployeeId is the employee whose tree is shown, and @viewingEmployeeId
                // decides which profiles can be granted.
                command.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, treeEmployeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));
                List<LocationTreeProfilePicker> retList = new List<LocationTreeProfilePicker>();

                using (var reader = command.ExecuteReader())
                {
                    // This is the location whose rows are being gathered. -1 only has to differ
                    // from the first row's id so that the first row starts a new group.
                    int currentLocationId = -1;
                    // This becomes true once a first-half row, the only kind that carries a
                    // location name, has built the picker for the current group.
                    bool foundLocation = false;
                    // Holds IsLocationVisible from the current location's first-half row, and is
                    // used only when the location has neither a direct nor an inherited profile.
                    bool enabled = false;

                    List<NameId> grantableProfiles = new List<NameId>();
                    List<InheritedProfileDisplay> inheritedProfiles = new List<InheritedProfileDisplay>();
                    LocationTreeProfilePicker locationTreeProfilePicker = null;

                    // The ORDER BY puts all rows of one location next to each other, and this loop
                    // relies on that. The order within a location is not fixed, so inherited rows
                    // can arrive before the named row and still land in the same lists.
                    while (reader.Read())
                    {
                        int exLocationId = Convert.ToInt32(reader[0]);

                        // A change of id closes the previous location. Its lists are attached, its
                        // Enabled flag is set, and fresh lists start for the new location.
                        if (exLocationId != currentLocationId)
                        {
                            if (foundLocation)
                            {
                                retList.Add(locationTreeProfilePicker);
                                locationTreeProfilePicker.GrantableProfiles = grantableProfiles;
                                locationTreeProfilePicker.InheritedProfiles = inheritedProfiles;
                                // Enabled is true when the location has a direct profile (any id
                                // other than -1) or at least one inherited profile; otherwise it
                                // falls back to the visibility flag. For example, with no profiles
                                // and IsLocationVisible 0 the picker is disabled.
                                if (locationTreeProfilePicker.SelectedProfile.Id != -1 || locationTreeProfilePicker.InheritedProfiles.Count > 0)
                                {
                                    locationTreeProfilePicker.Enabled = true;
                                }
                                else
                                {
                                    locationTreeProfilePicker.Enabled = enabled;
                                }
                            }
                            // Each location's grantable list starts with a clear entry whose id is
                            // -1, the same value that means no direct profile, so a direct profile
                            // can be cleared.
                            grantableProfiles = new List<NameId>(){new NameId(-1,"(" + GUIStrings.Clear + ")")};
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentLocationId = exLocationId;
                            foundLocation = false;
                        }

                        // Only first-half rows have a non-null LocationName. Later first-half rows
                        // for the same location, one per extra grantable profile, add to the lists
                        // without building the picker again. Locations excluded from the first
                        // half never get a picker, so their inherited rows are dropped.
                        if (!foundLocation && !Convert.IsDBNull(reader[2]))
                        {
                            foundLocation = true;
                            locationTreeProfilePicker = new LocationTreeProfilePicker(exLocationId,
                                Convert.ToString(reader[2]),
                                (LocationTypes)Convert.ToInt32(reader[3]),
                                Convert.ToInt32(reader[1]),
                                new NameId(Convert.ToInt32(reader[4]), Convert.ToString(reader[5])),
                                isChangedCallback);
                            // reader[8] is IsLocationVisible, which the COALESCE turns into 0 when
                            // the permission subquery has no row for the location.
                            enabled = Convert.ToBoolean(reader[8]);
                        }



                        // GrantId is NULL on second-half rows and on first-half rows for locations
                        // with nothing grantable, so only real grantable profiles are added.
                        if (!Convert.IsDBNull(reader[6]))
                        {
                            grantableProfiles.Add(new NameId(Convert.ToInt32(reader[6]), Convert.ToString(reader[7])));
                        }

                        // InheritedProfileId is non-null only on second-half rows. Columns 9 to 13
                        // give the profile, its source location or group, and whether the source
                        // is a group.
                        if (!Convert.IsDBNull(reader[9]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(
                                Convert.ToInt32(reader[9]),
                                Convert.ToString(reader[10]),
                                Convert.ToInt32(reader[11]),
                                Convert.ToString(reader[12]),
                                Convert.ToBoolean(reader[13])
                                ));
                        }
                    }

                    //Store last item
                    if (foundLocation)
                    {
                        // The last group has no following id change, so it is closed here with the
                        // same rule. An empty result never sets foundLocation, so the list stays
                        // empty.
                        retList.Add(locationTreeProfilePicker);
                        locationTreeProfilePicker.GrantableProfiles = grantableProfiles;
                        locationTreeProfilePicker.InheritedProfiles = inheritedProfiles;
                        if (locationTreeProfilePicker.SelectedProfile.Id != -1 || locationTreeProfilePicker.InheritedProfiles.Count > 0)
                        {
                            locationTreeProfilePicker.Enabled = true;
                        }
                        else
                        {
                            locationTreeProfilePicker.Enabled = enabled;
                        }
                    }
                }

                return retList;
            }
        }

        public List<ObjectProfilePicker> GetEmployeesProfilePickerForLocation(int locationId, int viewEmployeeId, Action isChangedCallback = null)
        {
            // The grantable profiles are loaded once for the viewing employee at this location,
            // and that one result is assigned to every picker that is returned.
            var grantableProfiles = new ProfilesGrantingDb(mDbConnection)
                .GetProfilesGrantableByEmployeeAtLocation(viewEmployeeId, locationId);

            // The first half gives one row per active employee, with the direct profile at the
            // location (-1 and '' when there is none) and visibility checked against the
            // employee's home location. The second half gives inherited rows: direct assignments
            // at strict ancestors, and group profiles at the location or its ancestors. ORDER BY
            // empId keeps each employee's rows together.
            using (DbCommand command =
                DalFactory.GetDbCommand(
                    @"
SELECT
   emp.ID as empId
  ,emp.DisplayName
  ,emp.HomeLocationID
  ,COALESCE(temp.ProfileId,-1) AS ElpSelectedProfileid
  ,COALESCE(temp.Name, '') AS ElpSelectedProfileName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsEmployeeVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
FROM Employees emp
  LEFT JOIN
    (
	/* Gets the direct assigned profile for employees at the location */
	SELECT
	  EmployeeId
	  ,ProfileId
	  ,p.Name
	FROM Employees_Locations_Profiles elp INNER JOIN Profiles p ON elp.ProfileId = p.Id
    WHERE elp.LocationId = @targetLocationId
    ) temp ON temp.EmployeeId = emp.ID

  LEFT JOIN
" + QueryStrings.PermissionSubQuery(Permissions.None) + @" viewPermission ON viewPermission.Descendant = emp.HomeLocationID
WHERE emp.Deactivated = 0

  UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   emp.ID
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int) AS ElpSelectedProfileid
  ,CAST(NULL AS nvarchar) AS ElpSelectedProfileName
  ,CAST(NULL AS int) AS IsEmployeeVisible
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
FROM Employees emp
  
 INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors */
  SELECT
	 elp.EmployeeId
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = elp.LocationId
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND tree.Descendant = @targetLocationId

  UNION

  /* Get inherited profiles from groups  */
  SELECT
    eg.EmployeeId
	,P.Id
	,P.Name
	,G.Id
	,G.Name
	,1
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	INNER JOIN Groups G ON eg.GroupId = G.Id
	INNER JOIN Profiles p ON p.ID = glp.ProfileId
  WHERE tree.Descendant = @targetLocationId
  ) inherited ON inherited.EmployeeId = emp.ID
WHERE emp.Deactivated = 0
ORDER BY empId",
                    mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));
                List<ObjectProfilePicker> retList = new List<ObjectProfilePicker>();

                using (var reader = command.ExecuteReader())
                {
                    // This is the employee whose rows are being gathered. -1 only has to differ
                    // from the first row's id.
                    int currentEmployeeId = -1;
                    bool foundEmployee = false;
                    // Holds IsEmployeeVisible from the employee's first-half row, and is used to
                    // decide whether the employee appears at all.
                    bool enabled = false;

                    List<InheritedProfileDisplay> inheritedProfiles = new List<InheritedProfileDisplay>();
                    ObjectProfilePicker objectProfilePicker = null;

                    while (reader.Read())
                    {
                        // reader[0] is the employee id in both halves, and it is the key the
                        // grouping uses.
                        int exEmployeeId = Convert.ToInt32(reader[0]);
                        if (exEmployeeId != currentEmployeeId)
                        {
                            // Unlike the location tree, an employee who is not visible, has no
                            // direct profile here and has no inherited profile is left out
                            // entirely rather than returned disabled. For example, visibility 0,
                            // profile -1 and no inherited rows means the employee is skipped.
                            if (foundEmployee)
                            {
                                if (enabled || objectProfilePicker.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                                {
                                    objectProfilePicker.GrantableProfiles = grantableProfiles;
                                    objectProfilePicker.SetInheritedProfiles(inheritedProfiles);
                                    retList.Add(objectProfilePicker);
                                }
                            }

                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentEmployeeId = exEmployeeId;
                            foundEmployee = false;
                        }

                        // DisplayName is non-null only on first-half rows, and there is one such
                        // row per employee, so this builds the picker once. Its home location
                        // comes from reader[2].
                        if (!foundEmployee && !Convert.IsDBNull(reader[1]))
                        {
                            foundEmployee = true;
                            objectProfilePicker = new ObjectProfilePicker(exEmployeeId,
                                Convert.ToString(reader[1]),
                                Convert.ToInt32(reader[2]),
                                new NameId(Convert.ToInt32(reader[3]), Convert.ToString(reader[4])), isChangedCallback, HotLinkTargetTypes.EmployeesTab);
                            // reader[5] is IsEmployeeVisible, which the COALESCE turns into 0 when
                            // the permission subquery has no row for the employee's home location.
                            enabled = Convert.ToBoolean(reader[5]);
                        }

                        // InheritedProfileId is non-null only on second-half rows. These rows are
                        // collected whether they arrive before or after the employee's named row.
                        if (!Convert.IsDBNull(reader[6]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(
                                Convert.ToInt32(reader[6]),
                                Convert.ToString(reader[7]),
                                Convert.ToInt32(reader[8]),
                                Convert.ToString(reader[9]),
                                Convert.ToBoolean(reader[10])
                                ));
                        }
                    }

                    //Store last item
                    if (foundEmployee)
                    {
                        // The final employee has no following id change, so the same inclusion
                        // rule is applied here after the loop.
                        if (enabled || objectProfilePicker.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                        {
                            objectProfilePicker.GrantableProfiles = grantableProfiles;
                            objectProfilePicker.SetInheritedProfiles(inheritedProfiles);
                            retList.Add(objectProfilePicker);
                        }
                    }
                }

                // Contains only employees that passed the inclusion rule, in ascending id order as
                // set by the query.
                return retList;
            }
        }


    }
}
