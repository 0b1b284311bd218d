/*
 * Maintains the Employees_Groups table that links employees to groups, and reads that membership
 * back in several shapes for display. Instances either suppress logging or carry a LogInfo whose
 * responsible employee and time are stamped onto EventLog rows. The two Update methods replace one
 * side of the relation wholesale. The wanted IDs are bulk-copied into a temporary table, and a
 * MERGE inserts and deletes rows to match while recording each change in a second temporary table.
 * In logging mode those changes become EventLog rows that are returned to the caller, and both
 * temporary tables are dropped at the end of each call.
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

namespace Database.Update
{
    /// <summary>
    /// Relations use Id1 for the employee ID and Id2 for the group ID throughout this class.
    /// </summary>
    public class EmployeesGroupsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        /// <summary>
        /// Set by the constructor: true for the connection-only constructor, false for the LogInfo
        /// one; it decides whether the Update methods write EventLog rows.
        /// </summary>
        private readonly bool mSuppressLogs;
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Only set by the LogInfo constructor; in suppressed mode it stays default(DateTime) and
        /// is never written, because the event-log inserts only run when logging.
        /// </summary>
        private readonly DateTime mLogTime;

        /// <summary>
        /// Constructor for suppressing logs
        /// </summary>
        public EmployeesGroupsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
            mSuppressLogs = true;
            // -1 marks that no responsible employee is known; the value is only read by
            // AddLoggingParameters, which suppressed mode never reaches.
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Takes the connection, responsible employee and timestamp from the LogInfo, so every
        /// event row written by this instance shares one EventTime.
        /// </summary>
        public EmployeesGroupsDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        /// <summary>
        /// Inserts a single pair and writes no event log, in either mode.
        /// </summary>
        public void Add(WcfIdRelation employeeGroup)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"INSERT INTO Employees_Groups (EmployeeId, GroupId)
            VALUES (@employeeId, @groupId)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeGroup.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, employeeGroup.Id2));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk-copies all pairs in one call; like the single Add, it writes no event log
        /// regardless of mode.
        /// </summary>
        public void Add(List<WcfIdRelation> employeeGroups)
        {
            using (DataTable table = new DataTable())
            {
                table.Columns.Add("EmployeeId", typeof(int));
                table.Columns.Add("GroupId", typeof(int));
                for (int i = 0; i < employeeGroups.Count; i++)
                {
                    table.Rows.Add(employeeGroups[i].Id1, employeeGroups[i].Id2);
                }

                DalFactory.BulkInsert(mDbConnection, "Employees_Groups", table);
            }
        }

        /// <summary>
        /// Makes the group's members exactly the given employee IDs. Example: group 5 holds
        /// employees 1 and 2 and the list is {2, 3}; the MERGE inserts (3, 5), deletes (1, 5) and
        /// leaves (2, 5) alone, so two changes are recorded. An empty list removes every member of
        /// the group. Returns the new event-log rows in logging mode and an empty list otherwise.
        /// </summary>
        public List<WcfEventLog> UpdateEmployeesForGroup(int groupId, List<int> employeeIds)
        {
            List<WcfEventLog> results;

            using (DataTable table = new DataTable())
            {
                table.Columns.Add("EmployeeId", typeof(int));
                for (int i = 0; i < employeeIds.Count; i++)
                {
                    table.Rows.Add(employeeIds[i]);
                }

                // Both temporary tables must exist before the bulk copy and the MERGE write into
                // them, so they are created together in one command first.
                using (DbCommand tempTableCommand = DalFactory.GetDbCommand(
                    DalFactory.CREATE_TEMP_TABLE + @"TempEmployees
                (
                    EmployeeId   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change       nvarchar(10),
                    EmployeeId   int
                );", mDbConnection))
                {
                    tempTableCommand.ExecuteNonQuery();
                }
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempEmployees", table);
            }

            // In suppressed mode, IDs with no Employees row are dropped from the temporary table
            // before the membership change, so they are never inserted.
            if (mSuppressLogs)
            {
                //Remove any IDs that are not for valid employees
                using (DbCommand command = DalFactory.GetDbCommand(@"
                DELETE FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployees WHERE EmployeeId IN
                (SELECT temp.EmployeeId FROM " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployees AS temp
                    LEFT JOIN Employees ON temp.EmployeeId = Employees.Id WHERE Employees.Id IS NULL)", mDbConnection))
                {
                    command.ExecuteNonQuery();
                }
            }

            // When DalFactory reports MERGE support, the changes are applied and recorded in one
            // statement; otherwise the delete-and-reinsert path below is used.
            if (DalFactory.SupportsMerge)
            {
                int rowsAffected;

                // Source employees without a row for this group are inserted, and this group's
                // rows whose employee is missing from the source are deleted. Each inserted or
                // deleted employee ID lands in TempLog with MERGE's $action text ('INSERT' or
                // 'DELETE'). The group filter on NOT MATCHED BY SOURCE keeps other groups' rows
                // out of the delete.
                using (DbCommand command = DalFactory.GetDbCommand(@"
                MERGE Employees_Groups AS eg
                USING
                (SELECT EmployeeId FROM #TempEmployees) AS Source
                    ON (eg.EmployeeId = Source.EmployeeId AND eg.GroupId = @groupId)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, GroupId)
                    VALUES (Source.EmployeeId, @groupId)
                    WHEN NOT MATCHED BY SOURCE AND eg.GroupId = @groupId THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.EmployeeId, DELETED.EmployeeId) EmployeeId
                    INTO #TempLog;
            ", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));

                    // The affected-row count is only used as the starting capacity of the results
                    // list.
                    rowsAffected = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    // The group's home location is read once and stored on every event row as
                    // ParentGroupID.
                    WcfGroup group = new Getters.WcfGroupGetter(mDbConnection).GetByPrimaryKey(groupId);
                    int groupHomeLocationId = group.HomeLocationId;

                    results = new List<WcfEventLog>(rowsAffected);

                    // Writes one EventLog row per TempLog entry, choosing the add or delete action
                    // from the change text, and returns the inserted rows through OUTPUT
                    // INSERTED.* so no second query is needed. The inner join with Employees drops
                    // any change whose employee has no Employees row and supplies that employee's
                    // home location as ParentAffEmpID.
                    using (DbCommand logInsertCommand = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        AffectedEmployeeId,
                        GroupId,
                        ParentAffEmpID,
                        ParentGroupID,
                        EmployeeId,
                        DataType)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        temp.EmployeeId,
                        @groupId,
                        emp.HomeLocationId,
                        @groupHomeLocationId,
                        @responsibleEmployeeId,
                        @dataType
                    FROM #TempLog temp
                    INNER JOIN Employees emp ON emp.ID = temp.EmployeeId", mDbConnection))
                    {
                        logInsertCommand.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                        logInsertCommand.Parameters.Add(DalFactory.GetDbParameter("@groupHomeLocationId", SqlDbType.Int, groupHomeLocationId));
                        // Supplies @time, @responsibleEmployeeId, @addActionId, @deleteActionId
                        // and @dataType used by the SELECT above.
                        AddLoggingParameters(logInsertCommand);

                        // Run as a reader because OUTPUT returns the new EventLog rows as a result
                        // set.
                        using (DbDataReader dr = logInsertCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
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
                // Logging mode is not handled on this path and throws NotImplementedException;
                // only suppressed mode continues, always returning an empty list.
                if (!mSuppressLogs)
                {
                    throw new NotImplementedException();
                }
                results = new List<WcfEventLog>(0);

                // Deletes every row for the group, then inserts one row per temporary-table ID;
                // the end state matches the MERGE path, but unchanged pairs are rewritten too.
                using (DbCommand updateCommand = DalFactory.GetDbCommand(@"
                    DELETE FROM Employees_Groups WHERE GroupId = @groupId;

                    INSERT INTO Employees_Groups (EmployeeId, GroupId)
                        SELECT EmployeeId, @groupId FROM TempEmployees
                ", mDbConnection))
                {
                    updateCommand.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));

                    updateCommand.ExecuteNonQuery();
                }
            }

            // Removes both temporary tables created at the start, so they do not stay on the
            // connection after this call.
            using (DbCommand dropTableCommand = DalFactory.GetDbCommand(
                @"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempEmployees;", mDbConnection))
            {
                dropTableCommand.ExecuteNonQuery();
            }

            return results;
        }

        /// <summary>
        /// Mirror of UpdateEmployeesForGroup with the roles swapped: it makes the employee's groups
        /// exactly the given group IDs, using TempGroups and a TempLog keyed by GroupId. An empty
        /// list removes the employee from every group. Unlike the group version, the group IDs are
        /// not checked against the Groups table in suppressed mode.
        /// </summary>
        public List<WcfEventLog> UpdateGroupsForEmployee(int employeeId, List<int> groupIds)
        {
            List<WcfEventLog> results;

            using (DataTable table = new DataTable())
            {
                table.Columns.Add("GroupId", typeof(int));
                for (int i = 0; i < groupIds.Count; i++)
                {
                    table.Rows.Add(groupIds[i]);
                }

                using (DbCommand tempTableCommand = DalFactory.GetDbCommand(
                    DalFactory.CREATE_TEMP_TABLE + @"TempGroups
                (
                    GroupId   int
                );
                " + DalFactory.CREATE_TEMP_TABLE + @"TempLog
                (
                    Change    nvarchar(10),
                    GroupId   int
                );", mDbConnection))
                {
                    tempTableCommand.ExecuteNonQuery();
                }
                DalFactory.BulkInsert(mDbConnection, DalFactory.TEMP_TABLE_PREFIX + "TempGroups", table);
            }

            if (DalFactory.SupportsMerge)
            {
                int rowsAffected;

                // Only this employee's rows can be deleted, because NOT MATCHED BY SOURCE is
                // filtered on @employeeId; each added or removed group ID is recorded in TempLog.
                using (DbCommand command = DalFactory.GetDbCommand(
                    @"MERGE Employees_Groups AS eg
                USING
                (SELECT GroupId FROM #TempGroups) AS Source
                    ON (eg.GroupId = Source.GroupId AND eg.EmployeeId = @employeeId)
                    WHEN NOT MATCHED BY TARGET THEN
                    INSERT (EmployeeId, GroupId)
                    VALUES (@employeeId, Source.GroupId)
                    WHEN NOT MATCHED BY SOURCE AND eg.EmployeeId = @employeeId THEN DELETE
                          
                    OUTPUT
                    $action Change,
                    COALESCE (INSERTED.GroupId, DELETED.GroupId) GroupId
                    INTO #TempLog;", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                    rowsAffected = command.ExecuteNonQuery();
                }

                if (!mSuppressLogs)
                {
                    // The employee's home location is read once and written to every event row as
                    // ParentAffEmpID; each group's own home location comes from the join below.
                    int employeeHomeLocationId = new EmployeeDb(mDbConnection, true).GetById(employeeId).HomeLocationId;

                    results = new List<WcfEventLog>(rowsAffected);

                    // Same shape as the group-side log insert; here the inner join with Groups
                    // drops any change whose group has no Groups row.
                    using (DbCommand logInsertCommand = DalFactory.GetDbCommand(@"INSERT INTO EventLog (
                        EventTime,
                        ActionId,
                        AffectedEmployeeId,
                        GroupId,
                        ParentAffEmpID,
                        ParentGroupID,
                        EmployeeId,
                        DataType)
                    OUTPUT
                        INSERTED.*
                    SELECT
                        @time,
                        CASE
                            WHEN temp.Change = 'INSERT' THEN @addActionId
                            ELSE @deleteActionId
                        END,
                        @employeeId,
                        temp.GroupId,
                        @employeeHomeLocationId,
                        grps.HomeLocationId,
                        @responsibleEmployeeId,
                        @dataType
                    FROM #TempLog temp
                    INNER JOIN Groups grps ON grps.Id = temp.GroupId", mDbConnection))
                    {
                        logInsertCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                        logInsertCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeHomeLocationId", SqlDbType.Int, employeeHomeLocationId));
                        AddLoggingParameters(logInsertCommand);

                        using (DbDataReader dr = logInsertCommand.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                results.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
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
                // As in UpdateEmployeesForGroup, logging mode throws on this path.
                if (!mSuppressLogs)
                {
                    throw new NotImplementedException();
                }
                results = new List<WcfEventLog>(0);

                // Clears all of the employee's memberships, then re-adds one per temporary-table
                // group ID.
                using (DbCommand updateCommand = DalFactory.GetDbCommand(@"
                    DELETE FROM Employees_Groups WHERE EmployeeId = @employeeId;

                    INSERT INTO Employees_Groups (EmployeeId, GroupId)
                        SELECT @employeeId, GroupId FROM TempGroups
                ", mDbConnection))
                {
                    updateCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                    updateCommand.ExecuteNonQuery();
                }
            }

            using (DbCommand dropTableCommand = DalFactory.GetDbCommand(
                @"DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempLog;
                DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + @"TempGroups;", mDbConnection))
            {
                dropTableCommand.ExecuteNonQuery();
            }

            return results;
        }

        /// <summary>
        /// Reads every pair by column position: ordinal 0 is the employee ID (Id1) and ordinal 1 is
        /// the group ID (Id2).
        /// </summary>
        public List<WcfIdRelation> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT EmployeeId, GroupId FROM Employees_Groups", mDbConnection))
            {
                List<WcfIdRelation> results = new List<WcfIdRelation>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        results.Add(new WcfIdRelation
                        {
                            Id1 = Convert.ToInt32(dr[0]),
                            Id2 = Convert.ToInt32(dr[1])
                        });
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Returns the group IDs for one employee in reader order; an employee with no memberships
        /// gives an empty list.
        /// </summary>
        public List<int> GetGroupsForEmployee(int employeeId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT GroupId FROM Employees_Groups WHERE EmployeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                List<int> results = new List<int>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        results.Add(Convert.ToInt32(dr[0]));
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Same as GetGroupsForEmployee with the filter and returned column swapped.
        /// </summary>
        public List<int> GetEmployeesForGroup(int groupId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT EmployeeId FROM Employees_Groups WHERE GroupId = @groupId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));

                List<int> results = new List<int>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        results.Add(Convert.ToInt32(dr[0]));
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Binds the parameters shared by both event-log inserts; the action IDs are the LogActions
        /// enum values, so each insert's CASE maps 'INSERT' to EmployeeGroupAdded and any other
        /// change text to EmployeeGroupDeleted.
        /// </summary>
        private void AddLoggingParameters(DbCommand command)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@responsibleEmployeeId", SqlDbType.Int, mResponsibleEmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)LogActions.EmployeeGroupAdded));
            command.Parameters.Add(DalFactory.GetDbParameter("@deleteActionId", SqlDbType.Int, (int)LogActions.EmployeeGroupDeleted));
            command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, 0));
            command.Parameters.Add(DalFactory.GetDbParameter("@changeSymbol", SqlDbType.NVarChar, EventLog.CHANGE_SYMBOL));
        }

        /// <summary>
        /// Returns one entry per active employee, marked as a member when an Employees_Groups row
        /// links that employee to the group. Visibility comes from the shared permission subquery
        /// joined on the employee's home location and is 0 when no permission row matches. The
        /// editable flag on every row is the caller's empCanChangeGroupMembers value.
        /// </summary>
        public List<DisplayClasses.ObjectIsMemberDisplay> GetEmployeeMembersWithDisplayForGroup(int groupId, int viewingEmployeeId, bool empCanChangeGroupMembers, Action isChangedCallback)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT 
   emp.ID
  ,emp.DisplayName
  ,emp.HomeLocationId
  ,eg.GroupId
  ,COALESCE(perms.IsVisible, 0)
FROM Employees emp
  LEFT JOIN Employees_Groups eg ON eg.GroupId = @groupId AND eg.EmployeeId = emp.ID
  LEFT JOIN " + QueryStrings.PermissionSubQuery(Permissions.EmployeeDetails) + @"
    perms ON perms.Descendant = emp.HomeLocationID
WHERE emp.Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                // The query text written here does not use @viewingEmployeeId; it is bound for the
                // permission subquery that QueryStrings inserts.
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewingEmployeeId));

                List<DisplayClasses.ObjectIsMemberDisplay> results = new List<DisplayClasses.ObjectIsMemberDisplay>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // eg.GroupId is NULL when the left join found no membership, so a non-null
                        // value means the employee is in the group.
                        results.Add(new DisplayClasses.ObjectIsMemberDisplay(Convert.ToInt32(dr[0]),
                            Convert.ToString(dr[1]),
                            Convert.ToInt32(dr[2]),
                            !Convert.IsDBNull(dr[3]),
                            Convert.ToBoolean(dr[4]),
                            empCanChangeGroupMembers,
                            HotLinkTargetTypes.EmployeesTab,
                            isChangedCallback));
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Returns one entry per active group, with membership for the given employee and per-group
        /// view and edit rights for the viewing employee.
        /// </summary>
        public List<DisplayClasses.ObjectIsMemberDisplay> GetGroupMembersWithDisplayForEmployee(int employeeId, int viewingEmployeeId, Action isChangedCallback = null)
        {
            // Permissions are gathered from two sources and combined: profiles the viewer holds
            // directly at a location, and profiles held by groups the viewer belongs to.
            // LocationsClosure lets a profile at an ancestor location apply to every descendant.
            // Adding 0 turns the bit columns into integers so MAX can be applied, and the outer
            // MAX per location merges both sources. For example, (view 1, edit 0) from a direct
            // profile and (view 0, edit 1) from a group give (1, 1). Groups whose location has no
            // permission row get 0 for both.
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT 
   g.Id
  ,g.Name
  ,g.HomeLocationId
  ,eg.GroupId
  ,COALESCE(perms.IsVisible, 0)
  ,COALESCE(perms.IsEditable, 0)
FROM Groups g
  LEFT JOIN Employees_Groups eg ON eg.GroupId = g.Id AND eg.EmployeeId = @employeeId

  LEFT JOIN
  (
  /* Get if the user has permission to see & edit the groups */
  SELECT
    Descendant
    ,MAX(viewPerm) AS IsVisible
	,MAX(editPerm) AS IsEditable
  FROM (
    /* Search locations for user permissions */
    SELECT
	   tree.Descendant
	  ,COALESCE(Max(P.GroupInfoView+0), 0) AS viewPerm
	  ,COALESCE(MAX(P.GroupMemberChange+0), 0) AS editPerm
    FROM LocationsClosure tree
      INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
      INNER JOIN Profiles P ON elp.ProfileId = P.ID
    WHERE elp.EmployeeId = @viewingEmployeeId
	GROUP BY tree.Descendant

    UNION

	/* Search groups for user permissions */
    SELECT
	   tree.Descendant
	  ,COALESCE(Max(P.GroupInfoView+0), 0) AS perm
	  ,COALESCE(MAX(P.GroupMemberChange+0), 0) AS editPerm
    FROM LocationsClosure tree
      INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
	  INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
	  INNER JOIN Profiles p ON p.ID = glp.ProfileId
    WHERE eg.EmployeeId = @viewingEmployeeId
	GROUP BY tree.Descendant
    ) q GROUP BY Descendant
  ) perms ON perms.Descendant = g.HomeLocationID

WHERE g.Deactivated = 0", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@viewingEmployeeId", SqlDbType.Int, viewingEmployeeId));

                List<DisplayClasses.ObjectIsMemberDisplay> results = new List<DisplayClasses.ObjectIsMemberDisplay>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Column 5 gives a per-group editable flag here, whereas the employee-side
                        // listing uses one flag from the caller for every row.
                        results.Add(new DisplayClasses.ObjectIsMemberDisplay(Convert.ToInt32(dr[0]),
                            Convert.ToString(dr[1]),
                            Convert.ToInt32(dr[2]),
                            !Convert.IsDBNull(dr[3]),
                            Convert.ToBoolean(dr[4]),
                            Convert.ToBoolean(dr[5]),
                            HotLinkTargetTypes.GroupsTab,
                            isChangedCallback));
                    }
                }
                return results;
            }
        }
        /// <summary>
        /// Collects the e-mail addresses of the group's active members, skipping members with no
        /// stored address.
        /// </summary>
        public List<string> GetEmployeeEmailsForGroup(int groupId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT 
   emp.Email
FROM Employees emp
  INNER JOIN Employees_Groups eg ON eg.GroupId = @groupId AND eg.EmployeeId = emp.ID
WHERE emp.Deactivated = 0
AND emp.Email IS NOT NULL", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));

                List<string> results = new List<string>();
                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        results.Add(Convert.ToString(dr[0]));
                    }
                }
                return results;
            }
        }
    }
}
