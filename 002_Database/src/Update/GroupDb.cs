using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.ChangeLogging;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Data access for user groups. A log-suppressing instance writes no Event Log or Pending
    /// Updates rows. A logging instance also records home location moves for every active site.
    /// </summary>
    public class GroupDb : IDbUpdaterFull<WcfGroup>, IDbUpdaterBulk<WcfGroup>
    {
        #region [-- Private Members --]

        /// <summary>
        /// The <see cref="DbConnection"/> that will be used while accessing the database.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// False only for server sync, where the caller supplies group IDs instead of the database
        /// generating them.
        /// </summary>
        private readonly bool mUseIdentityPK;

        /// <summary>
        /// Indicates whether this <see cref="GroupDb"/> instance should suppress the Event Log
        /// and Pending Updates for all of the changes it makes.
        /// </summary>
        private readonly bool mSuppressLogs;
        /// <summary>
        /// Set to -1 when logs are suppressed, since no entry is written in that mode.
        /// </summary>
        private readonly int mResponsibleEmployeeId;
        /// <summary>
        /// Left at default(DateTime) by the suppressing constructor. It is read only on the logging
        /// path.
        /// </summary>
        private readonly DateTime mLogTime;

        #endregion

        #region [-- Constructor --]

        /// <summary>
        /// Instantiates a new instance of <see cref="GroupDb"/>.
        /// The new instance will suppress the Event Log and Pending Updates
        /// for all changes it makes.
        /// </summary>
        /// <param name="dbConnection">The <see cref="DbConnection"/> that will be used while accessing the database.</param>
        /// <param name="useIdentityPK">Whether group ID should be an identity column (true, for anything other than server sync) or a whole number (false, only for server sync)</param>
        public GroupDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Instantiates a new instance of <see cref="GroupDb"/>.
        /// The new instance will record to the Event Log and create Pending Updates.
        /// </summary>
        /// <param name="logInformation"></param>
        public GroupDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            mUseIdentityPK = true;
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        #endregion

        #region [-- Interface Implementation --]

        /// <summary>
        /// Bulk insert copies the supplied IDs as they are, so duplicate or already-used IDs fail
        /// at the database. Column order must match the Groups table. An empty list sends an empty
        /// table.
        /// </summary>
        public void Add(List<WcfGroup> groups)
        {
            using (DataTable dataTable = new DataTable())
            {
                dataTable.Columns.Add("ID", typeof(int));
                dataTable.Columns.Add("Deactivated", typeof(bool));
                dataTable.Columns.Add("Name", typeof(string));
                dataTable.Columns.Add("HomeLocationID", typeof(int));

                for (int i = 0; i < groups.Count; i++)
                {
                    dataTable.Rows.Add(new object[] {
                        groups[i].Id,
                        groups[i].Deactivated,
                        groups[i].Name,
                        groups[i].HomeLocationId
                    });
                }

                DalFactory.BulkInsert(mDbConnection, "Groups", dataTable);
            }
        }

        /// <summary>
        /// With identity keys the generated ID is read back through OUTPUT INSERTED.ID and written
        /// into group.Id, so the caller's object is updated. Without them the caller's Id is
        /// inserted as given.
        /// </summary>
        public void Add(WcfGroup group)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
            @"INSERT INTO Groups
            (
                " + (mUseIdentityPK ? string.Empty : "ID, ") + @"
                Deactivated,
                Name,
                HomeLocationID
            )
            " + (mUseIdentityPK ? "OUTPUT INSERTED.ID" : string.Empty) + @"
            VALUES
            (
                " + (mUseIdentityPK ? string.Empty : "@id, ") + @"
                @deactivated,
                @name,
                @homeLocationId
            )", mDbConnection))
            {
                AddParameters(command, group);
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, group.Id));
                    command.ExecuteNonQuery();
                }
                else {
                    // The OUTPUT clause sits before VALUES in T-SQL, which is why the string
                    // places it there. ExecuteScalar returns the single new ID.
                    group.Id = (int)command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Matches by ID. If no row has that ID, nothing changes and no error is raised.
        /// </summary>
        public void Update(WcfGroup group)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
            @"UPDATE Groups
            SET
                Deactivated = @deactivated,
                Name = @name,
                HomeLocationID = @homeLocationId
            WHERE Groups.ID = @targetId", mDbConnection))
            {
                AddParameters(command, group);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, group.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Shared by Add and Update, so both statements must use these three parameter names.
        /// </summary>
        private void AddParameters(DbCommand command, WcfGroup group)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, group.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, group.Name));
            command.Parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, group.HomeLocationId));
        }
        #endregion

        /// <summary>
        /// Clear names of groups, except the specified group ID, which are not assigned to that group.
        /// Because groups currently have a unique constraint on their name, this updater clears 
        /// out conflicts for groups that have been assigned a name that is already in use.
        /// This operation causes no history to be recorded.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="groupName"></param>
        public void ClearUniqueFieldsNotAssignedToGroup(int groupId, string groupName)
        {
            // Each conflicting group is renamed to a fixed prefix followed by its own ID, so the
            // new names stay distinct. A null name matches no rows, because Name = NULL is never
            // true.
            using(DbCommand command = DalFactory.GetDbCommand(
            @"UPDATE Groups SET Name = ('GRP_TEMP_PLACEHOLDER_4291_' + CAST(ID AS nvarchar)) WHERE Name = @name AND ID <> @groupId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@groupId", SqlDbType.Int, groupId));
                command.Parameters.Add(DalFactory.GetDbParameter("@name", SqlDbType.NVarChar, groupName ?? (object)System.DBNull.Value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Migrate group home locations from one location to another. This operation
        /// makes no record of itself in the Event Log nor the Pending Updates table.
        /// Only for use where data is is being cleared from one location and assigned to
        /// the new "local" location as a result of being handed between locations.
        /// </summary>
        /// <param name="fromLocId">Groups who's home location is this location ID will be migrated.</param>
        /// <param name="toLocId">Groups who's home location is set to this location ID.</param>
        private List<WcfEventLog> MigrateGroupHomeLocationsNoLoggingOrPendingUpdates(int fromLocId, int toLocId)
        {
            // Returns an empty list so that callers see the same result shape whether or not
            // logging is on.
            using (DbCommand command = DalFactory.GetDbCommand(
            @"
UPDATE Groups SET HomeLocationId = @toLocationId
WHERE HomeLocationId = @fromLocationId
", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                command.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));

                command.ExecuteNonQuery();
            }
            return new List<WcfEventLog>();
        }

        /// <summary>
        /// Order matters: the temp table must exist before the UPDATE fills it. Both the log and
        /// pending update steps read it, and it is dropped last. If any step throws, the drop is
        /// skipped and #TempIds stays for the rest of the connection, so a later call on that
        /// connection fails at CREATE.
        /// </summary>
        public List<WcfEventLog> MigrateGroupHomeLocations(int fromLocId, int toLocId)
        {
            if (mSuppressLogs)
            {
                return MigrateGroupHomeLocationsNoLoggingOrPendingUpdates(fromLocId, toLocId);
            }

            int numRowsAffected;
            // Create a temporary table to store the ID of every group that will be updated
            using (DbCommand tempTableCommand = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + "TempIds (Id int)", mDbConnection))
            {
                tempTableCommand.ExecuteNonQuery();
            }

            using (DbCommand migrateHomeCommand = DalFactory.GetDbCommand(
            @"
UPDATE Groups SET HomeLocationId = @toLocationId
OUTPUT INSERTED.ID INTO #TempIds
WHERE HomeLocationId = @fromLocationId
", mDbConnection))
            {
                migrateHomeCommand.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                migrateHomeCommand.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));

                // Counts the moved groups. It sizes the log list, since each group yields two
                // entries.
                numRowsAffected = migrateHomeCommand.ExecuteNonQuery();
            }

            List<WcfEventLog> groups;
            // Then, create log entries, insert them, and return the log entries.
            using (DbCommand addEventLogCommand = DalFactory.GetDbCommand(
            @"
INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,GroupId
  ,ParentGroupID
  ,LocationDestID
  ,ParentDestID
  ,DataType)
OUTPUT
    INSERTED.*
SELECT
   @time
  ,y.actionId
  ,@employeeId
  ,temp.Id
  ,y.locId
  ,y.locId
  ,y.locId
  ,@dataType
FROM #TempIds temp
CROSS JOIN ( VALUES (@addActionId, @toLocationId), (@delActionId, @fromLocationId)) y (actionId, locId)", mDbConnection))
            {
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)LogActions.GroupHomeLocationAdded));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@delActionId", SqlDbType.Int, (int)LogActions.GroupHomeLocationRemoved));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                addEventLogCommand.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.Groups));
                using (DbDataReader reader = addEventLogCommand.ExecuteReader())
                {
                    // The list is named groups but holds the inserted event log rows returned by
                    // OUTPUT INSERTED.*.
                    groups = new List<WcfEventLog>(numRowsAffected * 2);
                    while (reader.Read())
                    {
                        groups.Add(EventLogDb.ReadEventLogFromSqlDataReader(reader));
                    }
                }
            }

            // Next, for every group that was updated, insert a pending update for all of the locations.
            using (DbCommand pendingUpdatesCommand = DalFactory.GetDbCommand(
            @"
UPDATE pu
SET TimeUpdated = @pendingUpdateTime
FROM PendingUpdates pu
INNER JOIN #TempIds AS groups ON pu.UpdateId = groups.Id
WHERE UpdateType = @pendingUpdateType;

INSERT INTO PendingUpdates(UpdateType, UpdateId, SecondaryId, ToolId, LocationId, TimeUpdated)
SELECT @pendingUpdateType, groups.Id, 0, 0, Devices.InventoryLocationID, @pendingUpdateTime
FROM Devices
INNER JOIN Locations ON Devices.InventoryLocationID = Locations.ID
CROSS JOIN #TempIds AS groups
LEFT JOIN PendingUpdates pu ON pu.UpdateType = @pendingUpdateType AND pu.UpdateId = groups.Id AND pu.LocationId = Devices.InventoryLocationID
WHERE Locations.Deactivated = 0 AND pu.UpdateType IS NULL;
", mDbConnection))
            {
                pendingUpdatesCommand.Parameters.Add(DalFactory.GetDbParameter("@pendingUpdateType", SqlDbType.Int, (int)PendingUpdateTypes.Group));
                pendingUpdatesCommand.Parameters.Add(DalFactory.GetDbParameter("@pendingUpdateTime", SqlDbType.DateTime, mLogTime));
                pendingUpdatesCommand.ExecuteNonQuery();
            }

            // The temp table is dropped through the platform prefix, while the queries above use
            // the SQL Server form #TempIds directly.
            using (DbCommand tempTableCommand = DalFactory.GetDbCommand("DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempIds", mDbConnection))
            {
                tempTableCommand.ExecuteNonQuery();
            }

            return groups;
        }
    }
}
