/*
 * Creates, edits and removes rows in Profiles, and works out the permissions an employee gets
 * through profiles at a location. Each permission is stored as its own column named after a
 * Permissions enum member. Update builds its SET list from those names, and
 * ExtractCombinedPermissionsFromDataReader reads them back into a bool array indexed by the enum's
 * integer values. The connection-only constructor suppresses event logging and lets the caller
 * choose whether IDs come from an identity column. The LogInfo constructor always uses identity
 * IDs and makes Delete write EventLog rows for the employee and group assignments it changes.
 * Delete either moves references onto a replacement profile or removes them, and uses temp tables
 * to carry the changed rows into the log inserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Database.ChangeLogging;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class ProfileDb : IDbUpdater<WcfProfile>
    {
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// When true, Delete creates no temp tables, adds no OUTPUT clauses and returns an empty
        /// log list.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Set to -1 by the connection-only constructor, which also suppresses logs. The value is
        /// written into EventLog.EmployeeId only when logging is on.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at its default by the connection-only constructor. It is read only when logs are
        /// written.
        /// </summary>
        private readonly DateTime mLogTime;
        /// <summary>
        /// When true, the database assigns the ID and Add reads it back. When false, the caller's
        /// profile.Id is inserted.
        /// </summary>
        private readonly bool mUseIdentityPK;

        public ProfileDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
        }

        public ProfileDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
            mUseIdentityPK = true;
        }

        /// <summary>
        /// The INSERT writes only Name and Protected, plus ID when identity keys are off. It then
        /// calls Update with the now-known id to write the permission columns.
        /// </summary>
        public void Add(WcfProfile profile)
        {
            using (var command = DalFactory.GetDbCommand(@"
            INSERT INTO Profiles
            (
                " + (mUseIdentityPK ? String.Empty : "ID, ") + @"
                Name,
                Protected
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : String.Empty)+ @"
            VALUES
            (
                " + (mUseIdentityPK ? String.Empty : "@id, ") + @"
                @name,
                @protected
            )", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, profile.Name));
                command.Parameters.Add(DalFactory.GetDbParameter("@protected", SqlDbType.Bit, profile.Protected));

                if (mUseIdentityPK)
                {
                    // OUTPUT INSERTED.ID returns the new key as a scalar, which is written back
                    // into the caller's profile object. The direct cast requires that scalar to be
                    // an int.
                    profile.Id = (int) command.ExecuteScalar();
                }
                else
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, profile.Id));
                    command.ExecuteNonQuery();
                }
            }

            Update(profile);
        }

        /// <summary>
        /// Name and Protected are always set. Each listed permission adds its column with a literal
        /// 1 or 0 rather than a parameter. For example, an allowed permission adds ", &lt;enum
        /// name&gt; = 1". Permission columns not in the list keep their stored values, and null
        /// Permissions updates only Name and Protected.
        /// </summary>
        public void Update(WcfProfile profile)
        {
            var sql = new System.Text.StringBuilder("UPDATE Profiles SET Name = @name, Protected = @protected");
            if (profile.Permissions != null)
            {
                foreach (var permission in profile.Permissions)
                {
                    sql.Append("," + Enum.GetName(typeof(Permissions), permission.Task) + " = " + (permission.Allowed ? "1" : "0"));
                }
            }

            sql.Append(" WHERE Id = @targetId");
            
            using (var command = DalFactory.GetDbCommand(sql.ToString(), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, profile.Id));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, profile.Name));
                command.Parameters.Add(DalFactory.GetDbParameter("@protected", SqlDbType.Bit, profile.Protected));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete's the old profile by updating references in other tables to the replacement profile,
        /// or deleting the unreferenced permissions.
        /// </summary>
        /// <param name="oldProfile">profile being deleted</param>
        /// <param name="replacementProfile">profile that should replace any references to the old profile. If this is null unreferenced permission will be DELETED!</param>
        /// <returns>A list of the events logged by this transaction</returns>
        public List<WcfEventLog> Delete(WcfProfile oldProfile, WcfProfile replacementProfile)
        {
            // The temp tables exist only when logging. The OUTPUT ... INTO clauses that fill them
            // below are emitted under the same condition, so both must stay in step.
            if (!mSuppressLogs)
            {
                using (var tables = DalFactory.GetDbCommand(@"
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLocationsLog
                (
                    EmployeeId int,
                    LocationId int
                );

                " + DalFactory.CREATE_TEMP_TABLE + @"TempGroupsLog
                (
                    GroupId    int,
                    LocationId int
                );", mDbConnection))
                {
                    tables.ExecuteNonQuery();
                }
            }

            // DBNull when no replacement is given. It is bound to every query, including the
            // DELETE statements that do not reference it.
            object newIdParam = replacementProfile == null ? (object)DBNull.Value : replacementProfile.Id;
            
            string[] queries;
            
            // Without a replacement, the assignments are deleted, and so is the profile along with
            // any profile that already names it as its replacement. With a replacement,
            // assignments are moved to the new profile, and the Profiles rows are kept but pointed
            // at it. For example, if profile 2 was earlier replaced by 3, deleting 3 in favour of
            // 5 sets ReplacementProfileId to 5 on both 2 and 3.
            if (replacementProfile == null)
            {
                queries = new []
                {
                    @"
                    DELETE FROM Employees_Locations_Profiles
                    " + (!mSuppressLogs ? @"
                    OUTPUT DELETED.EmployeeId EmployeeId, DELETED.LocationId LocationId INTO #TempLocationsLog
                    " : string.Empty) + @"
                    WHERE ProfileId = @oldProfileId",

                    @"
                    DELETE FROM Groups_Locations_Profiles
                    " + (!mSuppressLogs ? @"
                    OUTPUT DELETED.GroupId GroupId, DELETED.LocationId LocationId INTO #TempGroupsLog
                    " : string.Empty) + @"
                    WHERE ProfileId = @oldProfileId",
                    @"
                    DELETE FROM Profiles WHERE Id = @oldProfileId OR ReplacementProfileId = @oldProfileId"
                };
            }
            else
            {
                queries = new[]
                {
                    @"
                    UPDATE Employees_Locations_Profiles
                    SET ProfileId = @newProfileId
                    " + (!mSuppressLogs ? @"
                    OUTPUT DELETED.EmployeeId EmployeeId, DELETED.LocationId LocationId INTO #TempLocationsLog
                    " : string.Empty) + @"
                    WHERE ProfileId = @oldProfileId",

                    @"
                    UPDATE Groups_Locations_Profiles
                    SET ProfileId = @newProfileId
                    " + (!mSuppressLogs ? @"
                    OUTPUT DELETED.GroupId GroupId, DELETED.LocationId LocationId INTO #TempGroupsLog
                    " : string.Empty) + @"
                    WHERE ProfileId = @oldProfileId",
                    @"
                    UPDATE Profiles SET ReplacementProfileId = @newProfileId
                    WHERE Id = @oldProfileId OR ReplacementProfileId = @oldProfileId"
                };
            }

            // Runs the three statements in array order, handling the two assignment tables before
            // the Profiles rows.
            foreach (var sql in queries)
            {
                using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newProfileId", SqlDbType.Int, newIdParam));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldProfileId", SqlDbType.Int, oldProfile.Id));

                    command.ExecuteNonQuery();
                }
            }

            // Writes one EventLog row per captured group assignment and then one per employee
            // assignment. Each INSERT ... SELECT reads from a temp table and streams the inserted
            // rows back through OUTPUT INSERTED.*, and they are collected into the returned list.
            if (!mSuppressLogs)
            {
                var logsCreated = new List<WcfEventLog>();
                // ParentSourceId is the location itself when it passes the non-moveable location
                // type filter, and otherwise its depth-1 ancestor from LocationsClosure. That
                // ancestor is null when none exists, because of the LEFT JOIN. Captured rows whose
                // group or location no longer exists are dropped by the inner joins.
                using (var command = DalFactory.GetDbCommand(@"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        GroupId,
                        EmployeeId,
                        LocationSourceId,
                        ParentGroupId,
                        ParentSourceId,
                        DataType,
                        DataIdWas,
                        DataIdIs,
                        Data)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        @actionId,
                        temp.GroupId,
                        @employeeId,
                        temp.LocationId,
                        g.HomeLocationId,
                        CASE
                            WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
                            ELSE tree.Ancestor
                        END,
                        @dataType,
                        @oldProfileId,
                        @newProfileId,
                        @dataText
                    FROM #TempGroupsLog temp
                    INNER JOIN Groups g ON g.Id = temp.GroupId
                    INNER JOIN Locations loc ON loc.Id = temp.LocationId
                    LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1
                ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                    // Both employee and group rows are logged with the same LocationProfileChanged
                    // action.
                    command.Parameters.Add(DalFactory.GetDbParameter("@actionId", SqlDbType.Int, LogActions.LocationProfileChanged));
                    command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, 9));
                    // The data text pairs the old profile's name with the replacement's name,
                    // which is null when there is no replacement.
                    command.Parameters.Add(DalFactory.GetDbParameter("@dataText", SqlDbType.NVarChar, EventLog.FormatDataFieldForChange(oldProfile.Name, replacementProfile?.Name)));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldProfileId", SqlDbType.Int, oldProfile.Id));
                    command.Parameters.Add(DalFactory.GetDbParameter("@newProfileId", SqlDbType.Int, replacementProfile == null ? (object)DBNull.Value : replacementProfile.Id));

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            logsCreated.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }

                // Mirrors the group insert, but takes the affected employee and that employee's
                // HomeLocationId from #TempLocationsLog joined to Employees.
                using (var command = DalFactory.GetDbCommand(@"
                    INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        LocationSourceId,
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
                        @actionId,
                        temp.LocationId,
                        @employeeId,
                        temp.EmployeeId,
                        emp.HomeLocationId,
                        CASE
                            WHEN " + LocationTreeDb.GenerateNonMoveableLocationTypesSqlFilter("loc") + @" THEN temp.LocationId
                            ELSE tree.Ancestor
                        END,
                        @dataType,
                        @oldProfileId,
                        @newProfileId,
                        @dataText
                    FROM #TempLocationsLog temp
                    INNER JOIN Employees emp ON emp.Id = temp.EmployeeId
                    INNER JOIN Locations loc ON loc.Id = temp.LocationId
                    LEFT JOIN LocationsClosure tree ON tree.Descendant = temp.LocationId AND tree.Depth = 1
                ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@actionId", SqlDbType.Int, LogActions.LocationProfileChanged));
                    command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, 9));
                    command.Parameters.Add(DalFactory.GetDbParameter("@dataText", SqlDbType.NVarChar, EventLog.FormatDataFieldForChange(oldProfile.Name, replacementProfile?.Name)));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldProfileId", SqlDbType.Int, oldProfile.Id));
                    command.Parameters.Add(DalFactory.GetDbParameter("@newProfileId", SqlDbType.Int, replacementProfile == null ? (object)DBNull.Value : replacementProfile.Id));

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            logsCreated.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }

                // Both temp tables are dropped only after both log inserts have read from them.
                using (var dropTables = DalFactory.GetDbCommand(@"
                    DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLocationsLog; 
                    DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempGroupsLog;", mDbConnection))
                {
                    dropTables.ExecuteNonQuery();
                }

                return logsCreated;
            }
            else
            {
                // With logs suppressed, callers always receive an empty list.
                return new List<WcfEventLog>();
            }
        }

        /// <summary>
        /// An active profile is one with no ReplacementProfileId. The method returns -1 for a blank
        /// name or no match, and the first row's ID if several match.
        /// </summary>
        public int GetActiveIdByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return -1;

            using (var command = DalFactory.GetDbCommand(@"SELECT ID FROM Profiles WHERE Name = @name AND ReplacementProfileId IS NULL", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name));
                using (var dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        return Convert.ToInt32(dr["ID"]);
                    }
                    return -1;
                }
            }
        }

        /// <summary>
        /// Renames every other active profile that holds this name to the placeholder prefix
        /// followed by its own ID, freeing the name for profile id. For example, profile 12 becomes
        /// the prefix plus "12". A null name is bound as DBNull, and under the default ANSI_NULLS
        /// setting Name = NULL matches no row.
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            using (var command = DalFactory.GetDbCommand($@"UPDATE Profiles SET Name = ('PROFILES_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar))
                  WHERE Name = @name AND ReplacementProfileID IS NULL AND ID <> @id", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, id));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, name == null ? (object) DBNull.Value : name));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Collects profiles assigned to the employee directly, or through the employee's groups,
        /// at the location or any of its ancestors in LocationsClosure. UNION removes duplicate
        /// profile rows before they are OR-combined.
        /// </summary>
        public bool[] GetEmployeeCombinedPermissions(int employeeId, int locationId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT P.*
              FROM LocationsClosure tree
              INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
              INNER JOIN Profiles P ON elp.ProfileId = P.ID
              WHERE tree.Descendant = @targetLocationId AND
                    elp.EmployeeId = @targetEmployeeId

	          UNION

              SELECT P.*
              FROM LocationsClosure tree
              INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
              INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
              INNER JOIN Profiles p ON p.ID = glp.ProfileId
              WHERE tree.Descendant = @targetLocationId AND
	            eg.EmployeeId = @targetEmployeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, employeeId));

                using (var dr = command.ExecuteReader())
                {
                    return ExtractCombinedPermissionsFromDataReader(dr);
                }
            }
        }

        /// <summary>
        /// Direct rows exclude the target location itself, so they are inherited only from
        /// ancestors, and are flagged 0 with the location's id and name. Group rows include the
        /// target location and are flagged 1 with the group's id and name. The fifth column is
        /// converted to a bool, so true marks a group source.
        /// </summary>
        public List<InheritedProfileDisplay> GetEmployeeInheritedProfilesAtLocation(int employeeId, int locationId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT P.Id, P.Name, Loc.Id, Loc.Name, 0
              FROM LocationsClosure tree
              INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
              INNER JOIN Locations loc ON loc.Id = elp.LocationId
              INNER JOIN Profiles P ON elp.ProfileId = P.ID
              WHERE tree.Descendant = @targetLocationId AND tree.Ancestor <> @targetLocationId AND
                    elp.EmployeeId = @targetEmployeeId

	          UNION

              SELECT P.Id, P.Name, G.Id, G.Name, 1
              FROM LocationsClosure tree
              INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
              INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
              INNER JOIN Groups G ON glp.GroupId = G.Id
              INNER JOIN Profiles p ON p.ID = glp.ProfileId
              WHERE tree.Descendant = @targetLocationId AND
	                eg.EmployeeId = @targetEmployeeId", mDbConnection)
            )
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetEmployeeId", SqlDbType.Int, employeeId));

                using (var dr = command.ExecuteReader())
                {
                    var output = new List<InheritedProfileDisplay>();
                    while (dr.Read())
                    {
                        output.Add(new InheritedProfileDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), Convert.ToInt32(dr[2]), Convert.ToString(dr[3]), Convert.ToBoolean(dr[4])));
                    }
                    return output;
                }
            }
        }

        /// <summary>
        /// The length is the largest enum value plus one, so each value indexes its slot directly
        /// and every slot starts false. For example, values 0 to 4 give length 5. Gaps in the enum
        /// leave unused slots.
        /// </summary>
        public static bool[] GetDefaultPermissionsArray()
        {
            var allTasksEnumerated = (Permissions[])Enum.GetValues(typeof(Permissions));
            return new bool[allTasksEnumerated.Max(pv => (int)pv) + 1];
        }

        /// <summary>
        /// A permission becomes true if any returned profile grants it, and once true it is not
        /// read again. No rows leaves every entry false. Each enum member's name must exist as a
        /// column in the result.
        /// </summary>
        private static bool[] ExtractCombinedPermissionsFromDataReader(DbDataReader dr)
        {
            var permissionsEnumerated = (Permissions[])Enum.GetValues(typeof(Permissions));
            var combinedPermissions = new bool[permissionsEnumerated.Max(pv => (int)pv) + 1];
            while (dr.Read())
            {
                foreach (var permission in permissionsEnumerated)
                {
                    if (combinedPermissions[(int)permission] == false)
                    {
                        combinedPermissions[(int)permission] |= Convert.ToBoolean(dr[Enum.GetName(typeof(Permissions), permission)]);
                    }
                }
            }
            return combinedPermissions;
        }
    }
}
