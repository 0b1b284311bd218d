/*
 * Stores and reads the links between a group, a location and a profile in the
 * Groups_Locations_Profiles table, and builds the rows that profile-picker controls show. Single
 * and bulk inserts write rows directly. The two update methods load the wanted assignments into
 * temporary tables on the shared connection, reconcile the table against them with a MERGE, and,
 * when logging is on, turn the MERGE output into EventLog rows that they read back and return. The
 * picker methods run one UNION ALL query whose rows come sorted by id, and fold each run of rows
 * with the same id into one picker object. Which constructor is used decides whether updates write
 * event logs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using ToolControlSystem.EventLog;
using Database.DisplayClasses;
using Database.Getters;
using static Database.Update.QueryStrings;

namespace Database.Update
{
    /// <summary>
    /// Serves both the single-item and bulk updater interfaces for WcfProfileToLocation, running
    /// every statement on the one connection it was given; no member here opens or closes that
    /// connection.
    /// </summary>
    public class GroupsLocationsProfilesDb : IDbUpdater<WcfProfileToLocation>, IDbUpdaterBulk<WcfProfileToLocation>
    {
        /// <summary>
        /// Every command, including the temp-table CREATE and DROP in the update methods, runs on
        /// this connection, so the '#' temporary tables stay visible between the separate commands
        /// of one update call.
        /// </summary>
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// True only from the connection-only constructor; it turns off event logging, turns on the
        /// removal of unknown group ids in UpdateGroupProfilesForLocation, and is the only mode
        /// that may use the non-MERGE path.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Stays -1 in unlogged mode; it reaches the database only through AddLoggingParameters,
        /// which unlogged mode never calls.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;

        /// <summary>
        /// Unlogged mode: update methods return empty event-log lists and write nothing to
        /// EventLog.
        /// </summary>
        public GroupsLocationsProfilesDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Logged mode: connection, responsible employee and event time all come from the LogInfo,
        /// so a null argument throws NullReferenceException on the first read.
        /// </summary>
        public GroupsLocationsProfilesDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        #region IDbUpdater<WcfProfileToLocation> Interface Implementation


        /// <summary>
        /// Inserts one link row, with OwnerID written as GroupId; no existing row is checked first,
        /// so a duplicate is handled only by whatever the table itself enforces.
        /// </summary>
        public void Add(WcfProfileToLocation profileToLocation)
        {
            const string command = @"INSERT INTO Groups_Locations_Profiles
            (GroupId, LocationId, ProfileId)
            VALUES
            (@groupId, @locationId, @profileId)";

            using (DbCommand dbCommand = DalFactory.GetDbCommand(command, mDbConnection))
            {
                // The three parameters are typed Int to match the integer key columns of the
                // table.
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int,
                    profileToLocation.OwnerID));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int,
                    profileToLocation.LocationID));
                dbCommand.Parameters.Add(DalFactory.GetDbParameter("@profileId", SqlDbType.Int,
                    profileToLocation.ProfileID));
                dbCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk insert: copies the list into an in-memory DataTable whose column names equal the
        /// destination columns, then hands it to DalFactory.BulkInsert in a single call; a null
        /// list throws at profiles.Count.
        /// </summary>
        public void Add(List<WcfProfileToLocation> profiles)
        {
            // The DataTable is disposed once the bulk copy returns, since it exists only to carry
            // the rows.
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("GroupId", typeof(int));
                table.Columns.Add("LocationId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                for (int i = 0; i < profiles.Count; i++)
                {
                    table.Rows.Add(profiles[i].OwnerID, profiles[i].LocationID, profiles[i].ProfileID);
                }

                // The column names above must stay equal to the table's column names for the bulk
                // copy to place each value in its column.
                DalFactory.BulkInsert(mDbConnection, "Groups_Locations_Profiles", table);
            }
        }

        /// <summary>
        /// Update the profiles for linking groups at location
        /// </summary>
        /// <param name="locationId">Location to update at</param>
        /// <param name="profiles">New profiles for location</param>
        /// <returns>List of event logs for the changes</returns>
        public List<WcfEventLog> UpdateGroupProfilesForLocation(int locationId, WcfProfileRelation[] profiles)
        {
            // Holds the result: the EventLog rows written in logged MERGE mode, otherwise an empty
            // list. Work runs in a fixed order: stage the input, optionally drop unknown groups,
            // reconcile, log, then drop the temp tables.
            List<WcfEventLog> list;
            #region Create temporary table of data to update

            using (DataTable table = new DataTable())
            {
                table.Columns.Add("GroupId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                // Here TargetID is a group id, the same shape GetGroupProfilesForLocation returns,
                // so its output can be edited and passed back in.
                for (int i = 0; i < profiles.Length; i++)
                {
                    table.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }

                // TempGroupsLocation holds the wanted group-to-profile pairs for this location;
                // TempLog receives one row per change made by the MERGE, with a NULL old or new
                // profile for inserts and deletes.
                string createTempTablesCommand = @"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempGroupsLocation
                (
                    GroupId    int,
                    ProfileId  int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    GroupId      int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ";
                using (DbCommand command = DalFactory.GetDbCommand(createTempTablesCommand,
                    mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                // The bulk copy must follow the CREATE above, because it writes into the temp
                // table that command made.
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempGroupsLocation", table);
            }

            #endregion Create temporary table of data to update

            // Removes staged rows whose GroupId matches no row in Groups; for example, staged
            // groups 5 and 9 with only group 5 in Groups leaves only group 5 to merge.
            if (mSuppressLogs) //The data isn't really valid, so we'll remove it before going on
            {
                string removeInvalidGroups = @"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempGroupsLocation WHERE GroupId IN
                (SELECT temp.GroupId FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempGroupsLocation AS temp
                    LEFT JOIN Groups ON temp.GroupId = Groups.Id WHERE Groups.Id IS NULL)";
                using (DbCommand command = DalFactory.GetDbCommand(removeInvalidGroups,
                    mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }

            // With MERGE, only rows that really change are touched and recorded. Without it, every
            // row at the location is replaced and nothing is recorded.
            if (DalFactory.SupportsMerge)
            {
                int rowsAffected;
                #region Merge new items
                // Target rows are limited to this location. A matched row whose profile differs is
                // updated, a staged group with no row is inserted, and any row at the location
                // missing from the stage is deleted. Example: table {g1:p2, g3:p4}, stage {g1:p5,
                // g2:p2} gives g1 2→5, g2 NULL→2, g3 4→NULL, three TempLog rows. An unchanged pair
                // gives no output row. If a staged group repeats and matches an existing row, SQL
                // Server rejects the MERGE for touching one target row twice.
                const string mergeCommand = @"
                MERGE Groups_Locations_Profiles AS glp
                USING
                (SELECT GroupId, ProfileId FROM #TempGroupsLocation) AS Source
                    ON (glp.GroupId = Source.GroupId AND glp.LocationId = @locationId)
                    WHEN MATCHED AND glp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (GroupId, LocationId, ProfileId)
                    VALUES (Source.GroupId, @locationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND glp.LocationId = @locationId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.GroupId, DELETED.GroupId) GroupId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ";
                using (DbCommand cmd = DalFactory.GetDbCommand(mergeCommand,
                    mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                    // The affected-row count is used only to size the result list below.
                    rowsAffected = cmd.ExecuteNonQuery();
                }

                #endregion Merge new items

                if (!mSuppressLogs)
                {
                    #region Log changes

                    #region Get log parameters

                    // Written as ParentSourceID on every log row made for this location.
                    int parentLocationId = new LocationTreeDb(mDbConnection)
                        .GetParentLocationLoggingForLocationId(locationId);
                    #endregion Get log parameters

                    list = new List<WcfEventLog>(rowsAffected);

                    // Writes one EventLog row per TempLog row and returns it through OUTPUT
                    // INSERTED.*. ParentGroupID takes the group's HomeLocationId. The INNER JOIN
                    // to Groups means a change for a group missing from Groups gets no log row.
                    // Data reads old name, change symbol, new name, with '{}' standing in for the
                    // absent side, so an insert of profile Admin reads '{}' + symbol + 'Admin'.
                    const string storedProcedure = @"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        GroupId,
                        EmployeeId,
                        LocationSourceId,
                        ParentGroupID,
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
                        temp.GroupId,
                        @responsibleEmployeeId,
                        @locationId,
                        grps.HomeLocationId,
                        @locationParentId,
                        @dataType,
                        temp.OldProfileId,
                        temp.NewProfileId,
                        ISNULL(OldProfile.Name, '{}') + @changeSymbol + ISNULL(NewProfile.Name, '{}')
                    FROM #TempLog temp
                    LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                    LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                    INNER JOIN Groups grps ON grps.ID = temp.GroupId
                ";

                    using (DbCommand command = DalFactory.GetDbCommand(storedProcedure, mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationId",
                            SqlDbType.Int, locationId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@locationParentId",
                            SqlDbType.Int, parentLocationId));

                        // Adds @time, @responsibleEmployeeId, @changeActionId, @dataType and
                        // @changeSymbol, which the SQL above uses but does not bind itself.
                        AddLoggingParameters(command);

                        // Each returned row is a full EventLog row, so it can be parsed by the
                        // same reader used for stored event logs.
                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                list.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                            }
                        }
                    }
                    #endregion Log changes
                }
                else
                {
                    // Unlogged mode discards the TempLog rows; they are dropped with the table
                    // below.
                    list = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // Logged callers can't use this path, because a delete-and-reinsert leaves no
                // per-row change to record.
                if (!mSuppressLogs)
                {
                    throw new NotSupportedException();
                }
                list = new List<WcfEventLog>(0);
                // Replaces every link at the location with the staged rows, with no comparison, so
                // even unchanged rows are deleted and inserted again.
                const string updateCommand = @"
                    DELETE FROM Groups_Locations_Profiles WHERE LocationId = @locationId;

                    INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId)
                        SELECT GroupId, @locationId, ProfileId FROM TempGroupsLocation;
                ";
                using (DbCommand cmd = DalFactory.GetDbCommand(updateCommand,
                    mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
                    cmd.ExecuteNonQuery();
                }
            }

            // Both temp tables are dropped at the end so a later update on the same connection can
            // CREATE them again without a name clash.
            string removeTempTable = @"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempGroupsLocation;
                ";
            using (DbCommand cmd = DalFactory.GetDbCommand(removeTempTable, mDbConnection))
            {
                cmd.ExecuteNonQuery();
            }

            return list;
        }

        /// <summary>
        /// Update the profiles for linkable locations at group
        /// </summary>
        /// <param name="groupId">Group to update at</param>
        /// <param name="profiles">New profiles for group</param>
        /// <returns>List of event logs for the changes</returns>
        public List<WcfEventLog> UpdateLocationProfilesForGroup(int groupId, List<WcfProfileRelation> profiles)
        {
            // Mirrors UpdateGroupProfilesForLocation with the roles swapped: the group is fixed
            // and the staged rows are location-to-profile pairs. Staged location ids are not
            // checked against Locations here in either mode.
            List<WcfEventLog> list;
            #region Create temporary table of data to update

            using (DataTable table = new DataTable())
            {
                table.Columns.Add("LocationId", typeof(int));
                table.Columns.Add("ProfileId", typeof(int));

                // Here TargetID is a location id, the same shape GetLocationProfilesForGroup
                // returns.
                for (int i = 0; i < profiles.Count; i++)
                {
                    table.Rows.Add(profiles[i].TargetID, profiles[i].ProfileID);
                }

                string createTempTablesCommand = @"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLocationsGroup
                (
                    LocationId   int,
                    ProfileId    int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    LocationId   int,
                    OldProfileId int NULL,
                    NewProfileId int NULL
                );
            ";
                using (DbCommand command = DalFactory.GetDbCommand(createTempTablesCommand,
                    mDbConnection))
                {
                    command.ExecuteNonQuery();
                }

                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempLocationsGroup", table);
            }

            #endregion Create temporary table of data to update

            // Same choice as the group-side update: MERGE gives a per-row diff that can be logged,
            // and the fallback only does a full replace.
            if (DalFactory.SupportsMerge)
            {
                int rowsAffected;
                #region Merge new items
                // Target rows are limited to this group. A changed profile is updated, a new
                // location is inserted, and a link of this group to a location missing from the
                // stage is deleted. TempLog keys each change by LocationId.
                const string mergeCommand = @"
                MERGE Groups_Locations_Profiles AS glp
                USING
                (SELECT LocationId, ProfileId FROM #TempLocationsGroup) AS Source
                    ON (glp.LocationId = Source.LocationId AND glp.GroupId = @groupId)
                    WHEN MATCHED AND glp.ProfileId <> Source.ProfileId THEN
                    UPDATE SET ProfileId = Source.ProfileId
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (GroupId, LocationId, ProfileId)
                    VALUES (@groupId, Source.LocationId, Source.ProfileId)
                    WHEN NOT MATCHED BY SOURCE AND glp.GroupId = @groupId THEN DELETE
                          
                    OUTPUT
                    COALESCE (INSERTED.LocationId, DELETED.LocationId) LocationId,
                    DELETED.ProfileId OldProfileId,
                    INSERTED.ProfileId NewProfileId
                    INTO #TempLog;
            ";
                using (DbCommand cmd = DalFactory.GetDbCommand(mergeCommand,
                    mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                    rowsAffected = cmd.ExecuteNonQuery();
                }

                #endregion Merge new items

                if (!mSuppressLogs)
                {
                    #region Log changes

                    #region Get log parameters

                    // The group's HomeLocationId is written as ParentGroupID on every log row made
                    // by this call.
                    int parentGroupId = new WcfGroupGetter(mDbConnection, null, null).GetByPrimaryKey(groupId).HomeLocationId;
                    #endregion Get log parameters

                    list = new List<WcfEventLog>(rowsAffected);

                    // Builds one log row per changed location. ParentSourceID is the location
                    // itself when the LocationTreeDb filter matches the loc row; otherwise it is
                    // the location's direct parent from the depth-1 closure row, which is NULL
                    // when there is none. The INNER JOIN to Locations skips changes for ids
                    // missing from Locations, and '()' stands for an absent old or new profile
                    // name.
                    string storedProcedure = @"
                        INSERT INTO EventLog (
                            EventTime,
                            ActionId,
                            GroupId,
                            EmployeeId,
                            LocationSourceId,
                            ParentGroupID,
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
                            @groupId,
                            @responsibleEmployeeId,
                            temp.LocationId,
                            @groupParentId,
                            CASE
                                WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
                                ELSE tree.Ancestor
                            END,
                            @dataType,
                            temp.OldProfileId,
                            temp.NewProfileId,
                            ISNULL(OldProfile.Name, '()') + @changeSymbol + ISNULL(NewProfile.Name, '()')
                        FROM #TempLog temp
                        LEFT JOIN Profiles OldProfile ON OldProfile.Id = temp.OldProfileId
                        LEFT JOIN Profiles NewProfile ON NewProfile.Id = temp.NewProfileId
                        INNER JOIN Locations loc ON loc.Id = temp.LocationId
                        LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1
                    ";

                    using (DbCommand command = DalFactory.GetDbCommand(storedProcedure, mDbConnection))
                    {
                        command.Parameters.Add(DalFactory.GetDbParameter("@groupId",
                            SqlDbType.Int, groupId));
                        command.Parameters.Add(DalFactory.GetDbParameter("@groupParentId",
                            SqlDbType.Int, parentGroupId));

                        AddLoggingParameters(command);

                        using (DbDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                list.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                            }
                        }
                    }
                    #endregion Log changes
                }
                else
                {
                    list = new List<WcfEventLog>(0);
                }
            }
            else
            {
                // As in the group-side update, a logged caller gets NotSupportedException when
                // MERGE is unavailable.
                if (!mSuppressLogs)
                {
                    throw new NotSupportedException();
                }
                list = new List<WcfEventLog>(0);
                // Deletes every link of the group, then inserts the staged rows, so the group ends
                // with exactly the staged locations.
                const string updateCommand = @"
                    DELETE FROM Groups_Locations_Profiles WHERE GroupId = @groupId;

                    INSERT INTO Groups_Locations_Profiles (GroupId, LocationId, ProfileId)
                        SELECT @groupId, LocationId, ProfileId FROM TempLocationsGroup;
                ";
                using (DbCommand cmd = DalFactory.GetDbCommand(updateCommand,
                    mDbConnection))
                {
                    cmd.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                    cmd.ExecuteNonQuery();
                }
            }

            // Drops this method's two temp tables so the next call on the connection can recreate
            // them.
            string removeTempTable = @"
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLocationsGroup;
                ";
            using (DbCommand cmd = DalFactory.GetDbCommand(removeTempTable, mDbConnection))
            {
                cmd.ExecuteNonQuery();
            }

            return list;
        }

        

        /// <summary>
        /// Reads the whole link table in one query; an empty table yields an empty list, never
        /// null.
        /// </summary>
        public List<WcfProfileToLocation> GetListOfAll()
        {
            const string query = @"SELECT * FROM Groups_Locations_Profiles";

            using (DbCommand dbCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {
                List<WcfProfileToLocation> list = new List<WcfProfileToLocation>();

                using (DbDataReader dr = dbCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        list.Add(ExtractFromDataReader(dr));
                    }
                }

                return list;
            }
            
        }

        #endregion

        /// <summary>
        /// Returns the relation between profiles and locations for a single group
        /// </summary>
        /// <param name="groupId">Group to get</param>
        /// <returns>Profile relationships for group</returns>
        public List<WcfProfileRelation> GetLocationProfilesForGroup(int groupId)
        {
            const string query = "SELECT * FROM Groups_Locations_Profiles WHERE GroupId = @groupId";

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int,
                    groupId));
                List<WcfProfileRelation> list = new List<WcfProfileRelation>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Only LocationId and ProfileId are kept; the group id is implied by the
                        // argument.
                        list.Add(new WcfProfileRelation()
                        {
                            TargetID = Convert.ToInt32(dr["LocationId"]),
                            ProfileID = Convert.ToInt32(dr["ProfileId"])
                        });
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Returns the group profiles for a particular location
        /// </summary>
        /// <param name="locationId">Location to get</param>
        /// <returns>Group profile objects</returns>
        public List<WcfProfileRelation> GetGroupProfilesForLocation(int locationId)
        {
            const string query = "SELECT * FROM Groups_Locations_Profiles WHERE LocationId = @locationId";

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int,
                    locationId));
                List<WcfProfileRelation> list = new List<WcfProfileRelation>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Only GroupId and ProfileId are kept; the location id is implied by the
                        // argument.
                        list.Add(new WcfProfileRelation()
                        {
                            TargetID = Convert.ToInt32(dr["GroupId"]),
                            ProfileID = Convert.ToInt32(dr["ProfileId"])
                        });
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Binds the values shared by both event-log inserts: one action id, one data type and one
        /// change symbol for every row, plus the employee and time set at construction.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId",
                SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeActionId", SqlDbType.Int,
                (int)LogActions.LocationProfileChanged));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int,
                (int)EventLogDataTypes.Profiles));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
        }

        /// <summary>
        /// Maps GroupID to OwnerID; a NULL in any of the three columns makes Convert.ToInt32 throw.
        /// </summary>
        private static WcfProfileToLocation ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfProfileToLocation
            {
                OwnerID = Convert.ToInt32(dr["GroupID"]),
                LocationID = Convert.ToInt32(dr["LocationId"]),
                ProfileID = Convert.ToInt32(dr["ProfileId"])
            };
        }

        /// <summary>
        /// Returns one picker per active location that is not a WorkLocation, for the given group.
        /// Each picker carries the group's direct profile there, the profiles the viewing employee
        /// may grant there, the profiles the group inherits from ancestor locations, and whether
        /// the location is visible to that employee.
        /// </summary>
        public List<LocationTreeProfilePicker> GetLocationsTreeProfilePickerForGroup(int groupId, int viewEmployeeId, Action isChangedCallback)
        {
            // The first half yields one row per location and grantable profile, with the
            // location's name set. The second yields one row per profile the group holds at a
            // strict ancestor, with the name NULL. Only depth-1 parent edges and the root's own
            // rows are kept. Sorting by depth from the root, then parent, then id puts each
            // location's rows next to each other, which the reader loop relies on.
            const string selectNodes =
@"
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
	/* Gets the direct assigned profile for an group at a location */
	SELECT
	  LocationId
	  ,ProfileId
	  ,p.Name
	FROM Groups_Locations_Profiles glp INNER JOIN Profiles p ON glp.ProfileId = p.Id
    WHERE glp.GroupId = @groupId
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
  INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors with target group (don't inherit from other groups) */
  SELECT
	 tree.Descendant
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
    
    INNER JOIN Locations loc ON loc.Id = glp.LocationId
    INNER JOIN Profiles P ON glp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND glp.GroupId = @groupId
  ) inherited ON inherited.Descendant = tree.Descendant
  INNER JOIN LocationsClosure depthTree ON depthTree.Descendant = tree.Descendant AND depthTree.Ancestor = {5}
  WHERE tree.Depth = 1 OR tree.Descendant = {6}

ORDER BY Depth, ParentID, LocationID";

            // Profiles the viewing employee holds at each location, whether assigned at an
            // ancestor directly or through membership in a group assigned at an ancestor. The
            // outer query's ProfilesGranting join turns them into the profile ids the employee may
            // grant there. DISTINCT keeps one row per location and granted profile.
            const string employeeGrantableProfiles =
@"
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
     WHERE eg.EmployeeId = @viewingEmployeeId)";

            // Placeholders: {0}, {3}, {5} and {6} are the root location id, {1} is the
            // grantable-profile subquery, {2} the LocationInfoView permission subquery, and {4}
            // the excluded WorkLocation type.
            using (DbCommand command = DalFactory.GetDbCommand(string.Format(selectNodes,
                EventLog.ROOT_LOCATION_ID, employeeGrantableProfiles, PermissionSubQuery(Permissions.LocationInfoView),
                EventLog.ROOT_LOCATION_ID, (int)LocationTypes.WorkLocation, EventLog.ROOT_LOCATION_ID,
                EventLog.ROOT_LOCATION_ID),
                mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));

                List<LocationTreeProfilePicker> list = new List<LocationTreeProfilePicker>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    // Starts at -1 so the first row always counts as a new location.
                    int currentLocationId = -1;
                    // True once the current location's picker has been built from a row carrying
                    // its name.
                    bool se = false;
                    // Visibility of the current location, taken from column 8 of its named row.
                    bool loaded = false;

                    // Grantable profiles of the current location; each new location starts it
                    // again with the Clear entry.
                    List<NameId> gRs = new List<NameId>();
                    var inheritedProfiles = new List<InheritedProfileDisplay>();

                    LocationTreeProfilePicker currentPick = null;
                    while (dr.Read())
                    {
                        // Column 0 is the location id in both halves of the UNION.
                        var newLocationId = Convert.ToInt32(dr[0]);
                        if (newLocationId != currentLocationId)
                        {
                            // When the id changes, the previous location's picker is completed.
                            // Enabled is true when it has a selected or inherited profile,
                            // otherwise it follows visibility. Example: location 7 with grant rows
                            // 3 and 4 and one inherited row gives grantable [Clear, 3, 4], one
                            // inherited profile, and Enabled true.
                            if (se == true)
                            {
                                list.Add(currentPick);
                                currentPick.GrantableProfiles = gRs;
                                currentPick.InheritedProfiles = inheritedProfiles;
                                if (currentPick.SelectedProfile.Id != -1 || currentPick.InheritedProfiles.Count > 0)
                                {
                                    currentPick.Enabled = true;
                                }
                                else
                                {
                                    currentPick.Enabled = loaded;
                                }
                            }
                            
                            // Id -1 is the same value COALESCE gives for "no selected profile", so
                            // choosing Clear matches the unselected state.
                            gRs = new List<NameId>() { new NameId(-1, "(" + GUIStrings.Clear + ")") };
                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentLocationId = newLocationId;
                            se = false;
                        }
                        // Only first-half rows carry a name, and the picker is built from the
                        // first of them whatever its place among the location's rows. A location
                        // with only inherited rows, such as a WorkLocation the first half filtered
                        // out, never sets se and is dropped.
                        if (se == false && !Convert.IsDBNull(dr[2]))
                        {
                            se = true;
                            currentPick = new LocationTreeProfilePicker(newLocationId, Convert.ToString(dr[2]),
                                (LocationTypes)Convert.ToInt32(dr[3]), Convert.ToInt32(dr[1]),
                                new NameId(Convert.ToInt32(dr[4]), Convert.ToString(dr[5])), isChangedCallback);
                            loaded = Convert.ToBoolean(dr[8]);
                        }

                        // Inherited rows have NULL here, so only first-half rows add grantable
                        // profiles.
                        if (!Convert.IsDBNull(dr[6]))
                        {
                            gRs.Add(new NameId(Convert.ToInt32(dr[6]), Convert.ToString(dr[7])));
                        }

                        // Only second-half rows have an inherited profile id, so first-half rows
                        // add nothing here.
                        if (!Convert.IsDBNull(dr[9]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(Convert.ToInt32(dr[9]), Convert.ToString(dr[10]),
                                Convert.ToInt32(dr[11]), Convert.ToString(dr[12]), Convert.ToBoolean(dr[13])));
                        }
                    }
                    // The last location has no following id change, so it is completed here; an
                    // empty result leaves se false and returns an empty list.
                    if (se == true)
                    {
                        list.Add(currentPick);
                        currentPick.GrantableProfiles = gRs;
                        currentPick.InheritedProfiles = inheritedProfiles;
                        if (currentPick.SelectedProfile.Id != -1 || currentPick.InheritedProfiles.Count > 0)
                        {
                            currentPick.Enabled = true;
                        }
                        else
                        {
                            currentPick.Enabled = loaded;
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Returns one picker per active group for the given location, holding the group's direct
        /// profile there and any profile it holds at a strict ancestor of the location. A group is
        /// kept only if it has one of these or its home location is visible to the viewing
        /// employee.
        /// </summary>
        public List<Database.DisplayClasses.ObjectProfilePicker> GetGroupsProfilePickerForLocation(int locationId, int viewEmployeeId, Action isChangedCallback = null)
        {
            // Fetched once for the location, and this same list object becomes GrantableProfiles
            // of every returned picker.
            List<ToolControlSystem.DisplayClasses.NameId> grantableNames =
                new ProfilesGrantingDb(mDbConnection).GetProfilesGrantableByEmployeeAtLocation(viewEmployeeId, locationId);

            // The first half gives one row per active group, with its name, its direct profile at
            // the location (-1 if none) and the ViewGroups visibility of its home location. The
            // second half gives one nameless row per profile the group holds at an ancestor of the
            // location. ORDER BY groupId keeps each group's rows together.
            string selectNodes =
@"
SELECT
   g.Id AS groupId
  ,g.Name
  ,g.HomeLocationId
  ,COALESCE(temp.ProfileId,-1) AS GlpSelectedProfileid
  ,COALESCE(temp.Name, '') AS GlpSelectedProfileName
  ,COALESCE(viewPermission.IsVisible, 0) AS IsGroupVisible
  ,CAST(NULL AS int) AS InheritedProfileId
  ,CAST(NULL AS nvarchar) AS InheritedProfileName
  ,CAST(NULL AS int) AS InheritedSourceId
  ,CAST(NULL AS nvarchar) AS InheritedSourceName
  ,CAST(NULL AS int) AS InheritedSourceIsGroup
FROM Groups g
  LEFT JOIN
    (
	/* Gets the direct assigned profile for employees at the location */
	SELECT
	  GroupId
	  ,ProfileId
	  ,p.Name
	FROM Groups_Locations_Profiles glp INNER JOIN Profiles p ON glp.ProfileId = p.Id
    WHERE glp.LocationId = @targetLocationId
    ) temp ON temp.GroupId = g.ID

  LEFT JOIN
" + QueryStrings.PermissionSubQuery(Permissions.ViewGroups) + @" viewPermission ON viewPermission.Descendant = g.HomeLocationID
WHERE g.Deactivated = 0

  UNION ALL

/* Get inherited profiles at each location
   Include null placeholder columns to line up with info selected in top query
 */
SELECT
   g.ID
  ,CAST(NULL AS nvarchar)
  ,CAST(NULL AS int)
  ,CAST(NULL AS int) AS GlpSelectedProfileid
  ,CAST(NULL AS nvarchar) AS GlpSelectedProfileName
  ,CAST(NULL AS int) AS IsGroupVisible
  ,inherited.ProfileId
  ,inherited.ProfileName
  ,inherited.SourceId
  ,inherited.SourceName
  ,inherited.SourceIsGroup
FROM Groups g
 INNER JOIN 
  (
  /* Get inherited profiles from location tree ancestors of the groups */
  SELECT
	 glp.GroupId
	,P.Id AS ProfileId
	,P.Name AS ProfileName
	,Loc.Id AS SourceId
	,Loc.Name AS SourceName
	,0 AS SourceIsGroup
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = glp.LocationId
    INNER JOIN Profiles P ON glp.ProfileId = P.ID
  WHERE tree.Ancestor <> tree.Descendant AND tree.Descendant = @targetLocationId
  ) inherited ON inherited.GroupId = g.ID
WHERE g.Deactivated = 0
ORDER BY groupId";

            using (DbCommand command = DalFactory.GetDbCommand(selectNodes, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewEmployeeId));

                List<ObjectProfilePicker> list = new List<ObjectProfilePicker>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    // Despite its name, this tracks column 0, which is the group id in this query.
                    int currentLocationId = -1;
                    bool se = false;
                    bool loaded = false;

                    List<InheritedProfileDisplay> inheritedProfiles = new List<InheritedProfileDisplay>();

                    ObjectProfilePicker currentPick = null;
                    while (dr.Read())
                    {
                        var newLocationId = Convert.ToInt32(dr[0]);
                        // When the group id changes, the previous group's picker is kept only if
                        // visible, assigned or inheriting. For example, an invisible group with no
                        // profile at the location or its ancestors is left out.
                        if (newLocationId != currentLocationId)
                        {
                            if (se == true)
                            {
                                if (loaded || currentPick.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                                {
                                    currentPick.GrantableProfiles = grantableNames;
                                    currentPick.SetInheritedProfiles(inheritedProfiles);
                                    list.Add(currentPick);
                                }
                            }

                            inheritedProfiles = new List<InheritedProfileDisplay>();
                            currentLocationId = newLocationId;
                            se = false;
                        }
                        // Only first-half rows carry the group name, so the picker is built from
                        // the first such row; inherited rows seen before it still land in the list
                        // that was reset at the id change.
                        if (se == false && !Convert.IsDBNull(dr[1]))
                        {
                            se = true;
                            currentPick = new ObjectProfilePicker(newLocationId, Convert.ToString(dr[1]),
                                Convert.ToInt32(dr[2]), new NameId(Convert.ToInt32(dr[3]), Convert.ToString(dr[4])),
                                isChangedCallback, HotLinkTargetTypes.GroupsTab);
                            loaded = Convert.ToBoolean(dr[5]);
                        }

                        // Columns 6 to 10 are set only on second-half rows.
                        if (!Convert.IsDBNull(dr[6]))
                        {
                            inheritedProfiles.Add(new InheritedProfileDisplay(Convert.ToInt32(dr[6]), Convert.ToString(dr[7]),
                                Convert.ToInt32(dr[8]), Convert.ToString(dr[9]), Convert.ToBoolean(dr[10])));
                        }
                        
                    }
                    // Completes the last group, which has no following id change, under the same
                    // keep-or-drop rule.
                    if (se == true)
                    {
                        if (loaded || currentPick.SelectedProfile.Id != -1 || inheritedProfiles.Count > 0)
                        {
                            currentPick.GrantableProfiles = grantableNames;
                            currentPick.SetInheritedProfiles(inheritedProfiles);
                            list.Add(currentPick);
                        }
                    }
                }

                return list;
            }
        }
    }
}
