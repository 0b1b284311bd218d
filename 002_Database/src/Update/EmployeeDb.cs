using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database.ChangeLogging;
using Newtonsoft.Json.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Implements IEmployeeDb to provide methods to interact with the DATABASE for employees
    /// </summary>
    public class EmployeeDb : IDbUpdaterFull<WcfEmployee>, IDbUpdaterBulk<WcfEmployee>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseIdentityPK;
        private readonly bool mSuppressLogs;
        private readonly int mResponsibleEmployeeId;
        private readonly DateTime mLogTime;
        /// <summary>
        /// Each badge join matches at most the rows of one kind. If an employee has several badges
        /// of the same kind, the employee appears once per combination; single-row lookups then
        /// take only the first such row.
        /// </summary>
        private const string SelectClause = @"SELECT e.*, b.badge AS badge, tb.badge AS tempBadge, tb.EndTime AS tempEndTime
              FROM Employees AS e
              LEFT JOIN Badges AS b ON b.EmployeeId = e.Id AND b.Temporary=0 
              LEFT JOIN Badges AS tb ON tb.EmployeeId = e.Id AND tb.Temporary=1 ";

        /// <summary>
        /// Creates a new instance of employee Db class
        /// </summary>
        /// <param name="dbConnection">DB connection</param>
        /// <param name="useIdentityPK">true if PK is identity</param>
        public EmployeeDb(DbConnection dbConnection, bool useIdentityPK)
        {
            mDbConnection = dbConnection;
            mUseIdentityPK = useIdentityPK;
            // This constructor never writes event logs. The responsible employee is -1 and the log
            // time stays at its default, so the migration path that logs must not be reached from
            // an instance built this way.
            mSuppressLogs = true;
            mResponsibleEmployeeId = -1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmployeeDb"/> class.
        /// Creates a new instance of employee Db class
        /// </summary>
        /// <param name="logInformation">All the information related to logging, since employee Db needs to log
        /// more than anything else.</param>
        public EmployeeDb(LogInfo logInformation)
        {
            mSuppressLogs = false;
            mDbConnection = logInformation.DbConnection;
            // Add therefore always takes its id from the identity column here, and any id set on
            // the employee is ignored and overwritten.
            mUseIdentityPK = true; // The dbModel for employees always uses identity for PK's
            mResponsibleEmployeeId = logInformation.EmployeeId;
            mLogTime = logInformation.LogTime;
        }

        #region Writable methods
        /// <summary>
        /// Adds an employee passes as a parameter to the DATABASE
        /// </summary>
        /// <param name="employee">Employee to be added</param>
        public void Add(WcfEmployee employee)
        {
            // Get a new user sql command, and use an enclosing using statement.  This makes sure that the command
            // is disposed immediatly after use
            using (DbCommand command = DalFactory.GetDbCommand($@"
            {(mUseIdentityPK ? @"
            DECLARE @empId int
            DECLARE @table table (id int)
            " : string.Empty)}

            INSERT INTO Employees
            (
                {(mUseIdentityPK ? string.Empty : "ID, ")}
                Deactivated,
                LastName,
                FirstName,
                MiddleInitial,
                Title,
                DisplayName,
                CustomerId,
                UserName,
                HomeLocationID,
                ShiftID,
                ImageUpdated,
                Email,
                CellPhone,
                Carrier,
                Language
            )
            {(mUseIdentityPK ? "OUTPUT INSERTED.ID into @table" : string.Empty)}
            VALUES
            (
                {(mUseIdentityPK ? string.Empty : "@id, ")}
                @deactivated,
                @lastName,
                @firstName,
                @middleInitial,
                @title,
                @displayName,
                @customerId,
                @userName,
                @homeLocationId,
                @shiftID,
                @imageUpdated,
                @email,
                @cellPhone,
                @carrier,
                @language
            );

            {(mUseIdentityPK ? @"
                SELECT @empId = id from @table;
                " : string.Empty)}

            {(employee.Badge != null ? $@"
                    DELETE FROM Badges WHERE Badge=@badge AND Temporary<>0 AND EndTime < {DalFactory.GETUTCDATE};

                    INSERT INTO Badges
                    (
                        Badge,
                        Temporary,
                        EmployeeId
                    )
                    VALUES
                    (
                        @badge,
                        0,
                        {(mUseIdentityPK ? "@empId" : "@id")}
                    );
            " : string.Empty)}

            {(employee.TemporaryBadge != null ? $@"
                    DELETE FROM Badges WHERE Badge=@tempBadge AND Temporary<>0 AND EndTime < {DalFactory.GETUTCDATE};

                    INSERT INTO Badges
                    (
                        Badge,
                        Temporary,
                        EmployeeId,
                        EndTime
                    )
                    VALUES
                    (
                        @tempBadge,
                        1,
                        {(mUseIdentityPK ? "@empId" : "@id")},
                        @EndTime
                    );
            " : string.Empty)}

            {(mUseIdentityPK ? @"
                SELECT id from @table;
                " : string.Empty)}

            ", mDbConnection))
            {
                // The @id parameter is added only when it is part of the script, because the
                // identity script never references it.
                AddParams(command, employee);

                // Without an identity key, the caller must supply a unique employee.Id. With one,
                // the final SELECT in the script returns the new id, and ExecuteScalar reads it
                // into employee.Id.
                if (!mUseIdentityPK)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, employee.Id));
                    command.ExecuteNonQuery();
                }
                else
                    employee.Id = (int)command.ExecuteScalar();

                // The temporary badge object has to carry the new id, because on the identity path
                // the id only becomes known after the insert.
                if (employee.TemporaryBadge != null)
                    employee.TemporaryBadge.EmployeeId = employee.Id;
            }
        }

        /// <summary>
        /// Adds multiple employees passed as parameter to the DB
        /// in a bulk. Note this method will ignore the ID fields in the given
        /// employees
        /// </summary>
        /// <param name="employees">list of employees to be added to the DB in bulk</param>
        public void Add(List<WcfEmployee> employees)
        {
            using (DataTable employeeTable = new DataTable())
            {
                employeeTable.Columns.Add("ID", typeof(int));
                employeeTable.Columns.Add("Deactivated", typeof(bool));
                employeeTable.Columns.Add("LastName", typeof(string));
                employeeTable.Columns.Add("FirstName", typeof(string));
                employeeTable.Columns.Add("MiddleInitial", typeof(string));
                employeeTable.Columns.Add("Title", typeof(string));
                employeeTable.Columns.Add("DisplayName", typeof(string));
                employeeTable.Columns.Add("CustomerID", typeof(string));
                employeeTable.Columns.Add("UserName", typeof(string));
                employeeTable.Columns.Add("HomeLocationID", typeof(int));
                employeeTable.Columns.Add("ShiftID", typeof(int));
                employeeTable.Columns.Add("ImageUpdated", typeof(DateTime));
                employeeTable.Columns.Add("Email", typeof(string));
                employeeTable.Columns.Add("CellPhone", typeof(string));
                employeeTable.Columns.Add("Carrier", typeof(int));
                employeeTable.Columns.Add("Language", typeof(int));

                for (int i = 0; i < employees.Count; i++)
                {
                    employeeTable.Rows.Add(
                        employees[i].Id,
                        employees[i].Deactivated,
                        employees[i].LastName,
                        employees[i].FirstName,
                        employees[i].MiddleInitial,
                        employees[i].Title,
                        employees[i].DisplayName,
                        employees[i].CustomerId,
                        employees[i].UserName,
                        employees[i].HomeLocationId,
                        employees[i].ShiftId,
                        employees[i].ImageUpdated,
                        employees[i].Email,
                        employees[i].CellPhone,
                        employees[i].Carrier,
                        employees[i].Language);
                }

                // The bulk insert writes employees[i].Id into the ID column. The badge rows below
                // reuse the same ids, so for the badges to link correctly, the caller must already
                // have set ids that match the stored rows.
                DalFactory.BulkInsert(mDbConnection, "Employees", employeeTable);
            }

            using (DataTable badgeTable = new DataTable())
            {
                badgeTable.Columns.Add("EmployeeId", typeof(int));
                badgeTable.Columns.Add("Temporary", typeof(bool));
                badgeTable.Columns.Add("Badge", typeof(string));
                badgeTable.Columns.Add("EndTime", typeof(DateTime));

                for (int i = 0; i < employees.Count; i++)
                {
                    if (employees[i].Badge != null)
                        badgeTable.Rows.Add(employees[i].Id, false, employees[i].Badge, null);
                    if (employees[i].TemporaryBadge != null)
                        badgeTable.Rows.Add(employees[i].Id, true, employees[i].TemporaryBadge.Badge, employees[i].TemporaryBadge.EndTime);
                }

                DalFactory.BulkInsert(mDbConnection, "Badges", badgeTable);
            }
        }

        /// <summary>
        /// Adds the DB parameters needed for adding or updating a new employee using the shared code
        /// that can be calld by both the add method or the edit method
        /// </summary>
        /// <param name="command">Command to add the parameters to</param>
        /// <param name="employee">employee to get the parameter values from</param>
        private void AddParams(DbCommand command, WcfEmployee employee)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@deactivated", SqlDbType.Bit, employee.Deactivated));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastName", SqlDbType.NVarChar, employee.LastName ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@firstName", SqlDbType.NVarChar, employee.FirstName ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@middleInitial", SqlDbType.NVarChar, employee.MiddleInitial ?? string.Empty));
            command.Parameters.Add(DalFactory.GetDbParameter("@title", SqlDbType.NVarChar, employee.Title ?? string.Empty));
            // Unlike the neighbouring names, DisplayName is passed without an empty-string
            // fallback, so a null here reaches the database unchanged.
            command.Parameters.Add(DalFactory.GetDbParameter("@displayName", SqlDbType.NVarChar, employee.DisplayName));
            command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, employee.CustomerId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@userName", SqlDbType.NVarChar, employee.UserName ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@homeLocationId", SqlDbType.Int, employee.HomeLocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@shiftID", SqlDbType.Int, employee.ShiftId ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@email", SqlDbType.NVarChar, employee.Email ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@cellPhone", SqlDbType.NVarChar, employee.CellPhone ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@carrier", SqlDbType.Int, employee.Carrier ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@imageUpdated", SqlDbType.DateTime, employee.ImageUpdated ?? (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@badge", SqlDbType.NVarChar, employee.Badge ?? (object)DBNull.Value));
            // When there is no temporary badge, both the badge and its end time become DBNull. The
            // update script then skips inserting the temporary badge because of its IS NOT NULL
            // guard.
            command.Parameters.Add(DalFactory.GetDbParameter("@tempBadge", SqlDbType.NVarChar, employee.TemporaryBadge != null ? employee.TemporaryBadge.Badge : (object)DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@EndTime", SqlDbType.DateTime, (employee.TemporaryBadge == null) ? (object)DBNull.Value : employee.TemporaryBadge.EndTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@language", SqlDbType.Int, employee.Language ?? (object)DBNull.Value));
        }

        /// <summary>
        /// Updates an employee's information in the DB
        /// </summary>
        /// <param name="employee">Employee to be updated</param>
        public void Update(WcfEmployee employee)
        {
            // Get a new user sql command, and use an enclosing using statement.  This makes sure that the command
            // is disposed immediatly after use
            using (DbCommand command = DalFactory.GetDbCommand($@"
                UPDATE Employees
                SET
                    Deactivated = @deactivated,
                    LastName = @lastName,
                    FirstName = @firstName,
                    MiddleInitial = @middleInitial,
                    Title = @title,
                    DisplayName = @displayName,
                    CustomerId = @customerId,
                    UserName = @userName,
                    HomeLocationID = @homeLocationId,
                    ShiftID = @shiftID,
                    ImageUpdated = @imageUpdated,
                    Email = @email,
                    CellPhone = @cellPhone,
                    Carrier = @carrier,
                    Language = @language
                    
                WHERE Employees.ID = @targetId;

                DELETE FROM Badges WHERE EmployeeID = @targetId;
                DELETE FROM Badges WHERE Badge=@badge AND Temporary=1 AND EndTime < {DalFactory.GETUTCDATE};
                INSERT INTO Badges (Badge, Temporary, EmployeeId , EndTime)
                    SELECT @badge, 0, @targetId, NULL WHERE @badge IS NOT NULL;

                DELETE FROM Badges WHERE Badge=@tempBadge AND Temporary=1 AND EndTime < {DalFactory.GETUTCDATE};
                INSERT INTO Badges (Badge, Temporary, EmployeeId, EndTime)
                    SELECT @tempBadge, 1, @targetId, @EndTime WHERE @tempBadge IS NOT NULL;
            ", mDbConnection))
            {
                AddParams(command, employee);
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, employee.Id));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes any badges not currently assigned to the given employee ID
        /// This is useful if we don't want badges to be a part of the log
        /// in the case where we need to edit an anonymous user. In that case
        /// we will cleanup all these badges after the anonymous user is 
        /// added, and later can be updated without logging. This way we
        /// get one log for AddEmployee instead of many many updated employee logs
        /// </summary>
        /// <param name="employeeId">employee ID to keep ids of</param>
        /// <param name="primaryBadge">primary badge name</param>
        /// <param name="temporaryBadge">temporary badge name</param>
        public void ClearBadgesNotAssignedToUser(int employeeId, string primaryBadge, string temporaryBadge)
        {
            // A null badge compares as unknown in SQL, so passing null deletes nothing for that
            // statement. The primary value is kept only as this employee's permanent badge, and
            // the temporary value only as this employee's temporary badge.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"
            DELETE FROM Badges Where Badge = @primaryBadge AND (EmployeeId <> @employeeId OR Temporary = 1);
            DELETE FROM Badges Where Badge = @temporaryBadge AND (EmployeeId <> @employeeId OR Temporary = 0);", mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@primaryBadge", SqlDbType.NVarChar, primaryBadge ?? (object)DBNull.Value));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@temporaryBadge", SqlDbType.NVarChar, temporaryBadge ?? (object)DBNull.Value));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes any custom / user name fields not currently assigned to the given employee ID
        /// This is useful if we don't want custom / user name info to be a part of the log.
        /// </summary>
        /// <param name="employeeId">employee ID to keep ids of</param>
        /// <param name="customerId">CustomerID to keep</param>
        /// <param name="userName">userName to keep</param>
        public void ClearUniqueFieldsNotAssignedToUser(int employeeId, string customerId, string userName)
        {
            // Other employees holding the same user name or customer id lose it, so these values
            // stay unique to employeeId. A null argument matches no rows.
            using (DbCommand cmd = DalFactory.GetDbCommand(
                @"UPDATE Employees SET UserName = NULL WHERE UserName = @userName AND ID <> @employeeId;
                  UPDATE Employees SET CustomerId = NULL WHERE CustomerId = @customerId AND ID <> @employeeId;", mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@userName", SqlDbType.NVarChar, userName ?? (object)DBNull.Value));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId ?? (object)DBNull.Value));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deactivates the specified employee (sets the field) and removes its badges. 
        /// </summary>
        /// <param name="employee">employee to deactivate</param>
        public void Deactivate(WcfEmployee employee)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
            UPDATE Employees
            SET
                Deactivated = 1
                    
            WHERE Employees.ID = @targetId;

            DELETE FROM Badges WHERE EmployeeId=@targetId;
            ", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, employee.Id));
                command.ExecuteNonQuery();
                // The in-memory object is cleared to match the deleted badge rows.
                employee.Badge = null;
                employee.TemporaryBadge = null;
            }
        }
        #endregion

        #region Readable methods

        /// <summary>
        /// Gets the employee to first match the ID given
        /// </summary>
        /// <param name="id">ID to match</param>
        /// <returns>matching employee or null if it does not exist</returns>
        public WcfEmployee GetById(int id)
        {
            using (DbCommand command = DalFactory.GetDbCommand($@"{SelectClause}" +
                @" WHERE e.ID = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, id));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                        return ExtractFromDataReader(dr);

                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the employees with issued tools from the manage home id.
        /// </summary>
        /// <param name="permEmployeeId">The employee id who has the home locations we use to find the issued tools.</param>
        /// <returns>The employees that have tools issued from the employee's home location.</returns>
        public List<WcfEmployee> GetDistinctEmployeesWithIssuedTools(int permEmployeeId)
        {
            // The permission name is placed into the SQL text as a column name. It selects tools
            // whose home location lies under any location where the employee has view rights,
            // whether directly or through a group.
            using (DbCommand command = DalFactory.GetDbCommand($@"{string.Format(SelectClause)} INNER JOIN (
SELECT DISTINCT it.EmployeeId FROM IssuedTools it
INNER JOIN Tools t ON t.ID = it.ToolID
INNER JOIN 
(
    SELECT tree.Descendant FROM
    LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Profiles p ON elp.ProfileId = p.ID
    WHERE p.{Permissions.viewToolsLocal} = 1 AND elp.EmployeeId = @employeeId

    UNION

    SELECT tree.Descendant FROM
    LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON glp.LocationId = tree.Ancestor
    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
    INNER JOIN Profiles p ON glp.ProfileId = p.ID
    WHERE p.{Permissions.viewToolsLocal} = 1 AND eg.EmployeeId = @employeeId
) perms
ON perms.Descendant = t.HomeLocationID
) emps
 ON emps.EmployeeID = e.ID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, permEmployeeId));
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployee> result = new List<WcfEmployee>();

                    while (dr.Read())
                        result.Add(ExtractFromDataReader(dr));

                    return result;
                }
            }
        }

        /// <summary>
        /// Gets an employee from search of the given employee badge number
        /// </summary>
        /// <param name="badge">Badge number to match</param>
        /// <returns>Matching employee or null if they do not exist</returns>
        public WcfEmployee GetByBadge(string badge)
        {
            // Empty or null input returns null without a query.
            if (string.IsNullOrEmpty(badge))
                return null;

            using (DbCommand command = DalFactory.GetDbCommand($@"{SelectClause}"
              + $@" WHERE b.badge = @targetBadge OR (tb.badge = @targetBadge AND tb.EndTime > {DalFactory.GETUTCDATE})", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetBadge", SqlDbType.NVarChar, badge));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                        return ExtractFromDataReader(dr);

                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the ID for the matching user name
        /// </summary>
        /// <param name="userName">User name to look for</param>
        /// <returns>Id for the user name, or -1 if not found</returns>
        public int GetIdForUserName(string userName)
        {
            // Blank input, and also whitespace-only input, returns -1 without a query. The same
            // holds for customer ids below.
            if (string.IsNullOrWhiteSpace(userName))
                return -1;

            using (DbCommand command = DalFactory.GetDbCommand("SELECT ID FROM Employees WHERE UserName = @userName", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@userName", SqlDbType.NVarChar, userName));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? Convert.ToInt32(reader["ID"]) : -1;
                }
            }
        }

        /// <summary>
        /// Returns the ID for the matching CustomerID
        /// </summary>
        /// <param name="customerId">CustomerID to look for</param>
        /// <returns>Id for the CustomerID, or -1 if not found</returns>
        public int GetIdForCustomerId(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
                return -1;

            using (DbCommand command = DalFactory.GetDbCommand("SELECT ID FROM Employees WHERE CustomerID = @customerId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@customerId", SqlDbType.NVarChar, customerId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? Convert.ToInt32(reader["ID"]) : -1;
                }
            }
        }

        /// <summary>
        /// Gets all the employees in the DB
        /// </summary>
        /// <returns>List of all the employees</returns>
        public List<WcfEmployee> GetListOfAll()
        {
            using (DbCommand command = DalFactory.GetDbCommand(SelectClause, mDbConnection))
            {
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployee> result = new List<WcfEmployee>();

                    while (dr.Read())
                        result.Add(ExtractFromDataReader(dr));

                    return result;
                }
            }
        }

        /// <summary>
        /// Reads the next row of an open data reader and returns the employee associated with it
        /// </summary>
        /// <param name="dr">SqlDataReader ready to be read</param>
        /// <returns>employee referenced by the sql data reader</returns>
        private static WcfEmployee ExtractFromDataReader(DbDataReader dr)
        {
            var id = Convert.ToInt32(dr["ID"]);
            string tempbadge = Convert.ToString(dr["tempBadge"]);

            WcfTemporaryBadge tempBadgeObj = null;
            // An empty temporary-badge string is treated as no temporary badge. Convert.ToString
            // turns DBNull from the left join into an empty string.
            if (!string.IsNullOrWhiteSpace(tempbadge))
            {
                tempBadgeObj = new WcfTemporaryBadge()
                {
                    Badge = tempbadge,
                    EmployeeId = id,
                    EndTime = Convert.ToDateTime(dr["tempEndTime"])
                };
            }

            return new WcfEmployee()
            {
                Id = id,
                Deactivated = Convert.ToBoolean(dr["Deactivated"]),

                LastName = Convert.ToString(dr["LastName"]),
                FirstName = Convert.ToString(dr["FirstName"]),
                MiddleInitial = Convert.ToString(dr["MiddleInitial"]),
                Title = Convert.ToString(dr["Title"]),
                DisplayName = Convert.ToString(dr["DisplayName"]),
                CustomerId = Convert.IsDBNull(dr["CustomerID"]) ? null : Convert.ToString(dr["CustomerID"]),
                UserName = Convert.IsDBNull(dr["UserName"]) ? null : Convert.ToString(dr["UserName"]),
                HomeLocationId = Convert.ToInt32(dr["HomeLocationID"]),
                ShiftId = Convert.IsDBNull(dr["ShiftID"]) ? (int?)null : Convert.ToInt32(dr["ShiftID"]),
                ImageUpdated = Convert.IsDBNull(dr["ImageUpdated"]) ? (DateTime?)null : Convert.ToDateTime(dr["ImageUpdated"]),
                Email = Convert.IsDBNull(dr["Email"]) ? null : Convert.ToString(dr["Email"]),
                CellPhone = Convert.IsDBNull(dr["CellPhone"]) ? null : Convert.ToString(dr["CellPhone"]),
                Carrier = Convert.IsDBNull(dr["Carrier"]) ? (int?)null : Convert.ToInt32(dr["Carrier"]),
                Badge = Convert.IsDBNull(dr["badge"]) ? null : Convert.ToString(dr["badge"]),
                TemporaryBadge = tempBadgeObj,
                Language = Convert.IsDBNull(dr["Language"]) ? (Languages?)null : (Languages)Convert.ToInt32(dr["Language"])
            };
        }

        /// <summary>
        /// Gets all the employees in the DB. Optimized so that we can extra a huge
        /// number of employees much faster.
        /// </summary>
        /// <returns>List of all the employees</returns>
        public List<WcfEmployee> GetListOfAllOptimized()
        {
            using (DbCommand command = DalFactory.GetDbCommand(SelectClause, mDbConnection))
            {
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployee> result = new List<WcfEmployee>();
                    // Column ordinals are looked up once, before the loop, instead of looking each
                    // column up by name on every row. Here "badge" holds the temporary-badge
                    // ordinal and "badgeNum" holds the permanent one.
                    int id = dr.GetOrdinal("ID");
                    int badge = dr.GetOrdinal("tempBadge");
                    int deactivated = dr.GetOrdinal("Deactivated");
                    int lastName = dr.GetOrdinal("LastName");
                    int firstName = dr.GetOrdinal("FirstName");
                    int middleInitial = dr.GetOrdinal("MiddleInitial");
                    int title = dr.GetOrdinal("Title");
                    int displayName = dr.GetOrdinal("DisplayName");
                    int customerId = dr.GetOrdinal("CustomerID");
                    int username = dr.GetOrdinal("UserName");
                    int homelocationid = dr.GetOrdinal("HomeLocationID");
                    int shiftId = dr.GetOrdinal("ShiftID");
                    int imageUpdated = dr.GetOrdinal("ImageUpdated");
                    int email = dr.GetOrdinal("Email");
                    int cellPhone = dr.GetOrdinal("CellPhone");
                    int carrier = dr.GetOrdinal("Carrier");
                    int badgeNum = dr.GetOrdinal("badge");
                    int tempBadgeEndTime = dr.GetOrdinal("tempEndTime");
                    int language = dr.GetOrdinal("Language");

                    while (dr.Read())
                    {
                        int tempId = Convert.ToInt32(dr[id]);
                        string bdge = Convert.ToString(dr[badge]);

                        WcfTemporaryBadge tempBadgeObj = null;
                        if (!string.IsNullOrWhiteSpace(bdge))
                        {
                            tempBadgeObj = new WcfTemporaryBadge()
                            {
                                Badge = bdge,
                                EmployeeId = tempId,
                                EndTime = Convert.ToDateTime(dr[tempBadgeEndTime])
                            };
                        }

                        result.Add(new WcfEmployee()
                        {
                            Id = tempId,
                            Deactivated = Convert.ToBoolean(dr[deactivated]),

                            LastName = Convert.ToString(dr[lastName]),
                            FirstName = Convert.ToString(dr[firstName]),
                            MiddleInitial = Convert.ToString(dr[middleInitial]),
                            Title = Convert.ToString(dr[title]),
                            DisplayName = Convert.ToString(dr[displayName]),
                            CustomerId = Convert.IsDBNull(dr[customerId]) ? null : Convert.ToString(dr[customerId]),
                            UserName = Convert.IsDBNull(dr[username]) ? null : Convert.ToString(dr[username]),
                            HomeLocationId = Convert.ToInt32(dr[homelocationid]),
                            ShiftId = Convert.IsDBNull(dr[shiftId]) ? (int?)null : Convert.ToInt32(dr[shiftId]),
                            ImageUpdated = Convert.IsDBNull(dr[imageUpdated]) ? (DateTime?)null : Convert.ToDateTime(dr[imageUpdated]),
                            Email = Convert.IsDBNull(dr[email]) ? null : Convert.ToString(dr[email]),
                            CellPhone = Convert.IsDBNull(dr[cellPhone]) ? null : Convert.ToString(dr[cellPhone]),
                            Carrier = Convert.IsDBNull(dr[carrier]) ? (int?)null : Convert.ToInt32(dr[carrier]),
                            Badge = Convert.IsDBNull(dr[badgeNum]) ? null : Convert.ToString(dr[badgeNum]),
                            TemporaryBadge = tempBadgeObj,
                            Language = Convert.IsDBNull(dr[language]) ? (Languages?)null : (Languages)Convert.ToInt32(dr[language])
                        });
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets a list of all the employees that present in the issuedTools table 
        /// </summary>
        public List<WcfEmployee> GetEmployeesWithIssuedTools()
        {
            using (DbCommand command = DalFactory.GetDbCommand($@"SELECT e.*, b.badge AS badge, tb.badge AS tempBadge, tb.EndTime AS tempEndTime
              FROM Employees AS e
              LEFT JOIN Badges AS b ON b.EmployeeId = e.Id AND b.Temporary=0 
              LEFT JOIN Badges AS tb ON tb.EmployeeId = e.Id AND tb.Temporary=1 
                    INNER JOIN (Select distinct employeeId AS eit FROM ISSUEDTOOLS) AS it ON it.eit = e.Id", mDbConnection))
            {
                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployee> result = new List<WcfEmployee>();

                    while (dr.Read())
                        result.Add(ExtractFromDataReader(dr));

                    return result;
                }
            }
        }

        /// <summary>
        /// Gets a list of employees for the given location ID
        /// </summary>
        /// <param name="locationId">Location ID to look for</param>
        /// <returns>list of employees</returns>
        public List<WcfEmployee> GetEmployeesForLocation(int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT e.*, b.badge AS badge, tb.badge AS tempBadge, tb.EndTime AS tempEndTime
              FROM Employees AS e
              LEFT JOIN Badges AS b ON b.EmployeeId = e.Id AND b.Temporary=0 
              LEFT JOIN Badges AS tb ON tb.EmployeeId = e.Id AND tb.Temporary=1 
                    INNER JOIN LocationsClosure as lc ON lc.Descendant = e.HomeLocationId
                    WHERE lc.Ancestor = @locationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<WcfEmployee> result = new List<WcfEmployee>();

                    while (dr.Read())
                        result.Add(ExtractFromDataReader(dr));

                    return result;
                }
            }
        }

        /// <summary>
        /// Gets an employees for the given location ID
        /// </summary>
        /// <param name="employeeId">Employee ID to look for</param>
        /// <param name="locationId">Location ID to look for</param>
        /// <returns>list of employees</returns>
        public WcfEmployee GetEmployeeForLocation(int employeeId, int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"SELECT e.*, b.badge AS badge, tb.badge AS tempBadge, tb.EndTime AS tempEndTime
              FROM Employees AS e
              LEFT JOIN Badges AS b ON b.EmployeeId = e.Id AND b.Temporary=0 
              LEFT JOIN Badges AS tb ON tb.EmployeeId = e.Id AND tb.Temporary=1 
                    INNER JOIN LocationsClosure as lc ON lc.Descendant = e.HomeLocationId
                    WHERE lc.Ancestor = @locationId AND e.Id = @employeeId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                        return ExtractFromDataReader(dr);

                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the list of employees and employee id with any profile attached to the give locaiton id.
        /// </summary>
        /// <param name="locationId">The target location id.</param>
        /// <returns>List of employees and employee id with any profile attached to the give locaiton id.</returns>
        public List<NameId> GetEmployeesNameIdWithProfileForLocation(int locationId)
        {
            using (DbCommand command = DalFactory.GetDbCommand(@"
SELECT 
   emp.Id
  ,emp.DisplayName
FROM Employees emp
WHERE EXISTS
(
  SELECT EmployeeId FROM
  (
    SELECT elp.EmployeeId AS EmployeeId
    FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    WHERE tree.Descendant = @targetLocationId

    UNION

    SELECT eg.EmployeeId
    FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
    WHERE tree.Descendant = @targetLocationId
  ) profs WHERE profs.EmployeeId = emp.Id
)
AND emp.Deactivated = 0
", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId", SqlDbType.Int, locationId));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    List<NameId> result = new List<NameId>();

                    while (dr.Read())
                    {
                        result.Add(new NameId(Convert.ToInt32(dr[0]), Convert.ToString(dr[1])));   
                    }

                    return result;
                }
            }
        }
        #endregion

        /// <summary>
        /// Moves employees without using the temp table. Callers always get an empty event list
        /// from this path.
        /// </summary>
        private List<WcfEventLog> MigrateEmployeeHomeLocationsNoLoggingOrPendingUpdates(int fromLocId, int toLocId)
        {
            // Migrate the employees the old way, don't attempt to do logging.
            // If we do this by accident, logging will all fail because it
            // will try to create a temporary table that already exists.
            using (DbCommand cmd = DalFactory.GetDbCommand(@"
UPDATE Employees SET HomeLocationId = @toLocationId
WHERE HomeLocationId = @fromLocationId
", mDbConnection))
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));

                cmd.ExecuteNonQuery();
            }

            // Nothing to return in this case, since we aren't logging anything
            return new List<WcfEventLog>();
        }

        /// <summary>
        /// Migrates all the employees from one location to another.
        /// </summary>
        /// <param name="fromLocId">The location ID to migrate the employees from.</param>
        /// <param name="toLocId">The location ID to migrate the employees to.</param>
        public List<WcfEventLog> MigrateEmployeeHomeLocations(int fromLocId, int toLocId)
        {
            // Instances built from a bare connection always suppress logs and have no responsible
            // employee or log time, so they take the path that moves rows without writing events
            // or pending updates.
            if (mSuppressLogs)
                return MigrateEmployeeHomeLocationsNoLoggingOrPendingUpdates(fromLocId, toLocId);

            int modifiedRecordCount;
            List<WcfEventLog> allEvents;

            // Create a temp table for us to store the IDs of the modified employees.
            // These IDs are used to write an add and a delete event log for every moved
            // employee and to queue pending updates for them.
            using (DbCommand temp = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + "TempIds (Id int)", mDbConnection))
                temp.ExecuteNonQuery();

            // The OUTPUT clause records each moved employee's id in the temp table, which the
            // event-log insert and the pending-update step below both read. Employees whose home
            // location is not exactly fromLocId are not moved; descendant locations are left
            // alone.
            using (DbCommand update = DalFactory.GetDbCommand(@"
UPDATE Employees SET HomeLocationId = @toLocationId
OUTPUT INSERTED.ID INTO #TempIds
WHERE HomeLocationId = @fromLocationId
", mDbConnection))
            {
                update.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                update.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));

                // The returned row count is the number of moved employees. It is used only to
                // presize the event list, so a count of zero still leads to an empty but valid
                // list.
                modifiedRecordCount = update.ExecuteNonQuery();
            }

            using (DbCommand logCmd = DalFactory.GetDbCommand(@"
INSERT INTO EventLog (
   EventTime
  ,ActionId
  ,EmployeeId
  ,AffectedEmployeeId
  ,ParentAffEmpID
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
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@time", SqlDbType.DateTime, mLogTime));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, mResponsibleEmployeeId));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@addActionId", SqlDbType.Int, (int)LogActions.EmployeeHomeLocationAdded));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@delActionId", SqlDbType.Int, (int)LogActions.EmployeeHomeLocationRemoved));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@toLocationId", SqlDbType.Int, toLocId));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@fromLocationId", SqlDbType.Int, fromLocId));
                logCmd.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, (int)EventLogDataTypes.Employees));

                using (var dr = logCmd.ExecuteReader())
                {
                    // Two event rows are written for each moved employee, an add at the
                    // destination and a delete at the source, so 3 moved employees give 6 rows;
                    // the capacity is sized to match.
                    allEvents = new List<WcfEventLog>(modifiedRecordCount * 2);

                    while (dr.Read())
                        allEvents.Add(EventLogDb.ReadEventLogFromSqlDataReader(dr));
                }
            }

            // Manage pending updates
            using (DbCommand manPendingUpdates = DalFactory.GetDbCommand(@"
UPDATE pu
SET TimeUpdated = @pendingUpdateTime
FROM PendingUpdates pu
INNER JOIN #TempIds AS employees ON pu.UpdateId = employees.Id
WHERE UpdateType = @pendingUpdateType;

INSERT INTO PendingUpdates(UpdateType, UpdateId, SecondaryId, ToolId, LocationId, TimeUpdated)
SELECT @pendingUpdateType, employees.Id, 0, 0, Devices.InventoryLocationID, @pendingUpdateTime
FROM Devices
INNER JOIN Locations ON Devices.InventoryLocationID = Locations.ID
CROSS JOIN #TempIds AS employees
LEFT JOIN PendingUpdates pu ON pu.UpdateType = @pendingUpdateType AND pu.UpdateId = employees.Id AND pu.LocationId = Devices.InventoryLocationID
WHERE Locations.Deactivated = 0 AND pu.UpdateType IS NULL;
            ", mDbConnection))
            {
                manPendingUpdates.Parameters.Add(DalFactory.GetDbParameter("@pendingUpdateType", SqlDbType.Int, (int)PendingUpdateTypes.Employee));
                manPendingUpdates.Parameters.Add(DalFactory.GetDbParameter("@pendingUpdateTime", SqlDbType.DateTime, mLogTime));
                manPendingUpdates.ExecuteNonQuery();
            }

            // Drop the temp table
            using (DbCommand drop = DalFactory.GetDbCommand("DROP TABLE " + DalFactory.TEMP_TABLE_PREFIX + "TempIds", mDbConnection))
                drop.ExecuteNonQuery();

            return allEvents;
        }


        /// <summary>
        /// Gets the list of Employees which can edit profiles.
        /// </summary>
        public List<int> GetActiveEmployeeIdsWhoCanEditProfiles()
        {
            using (DbCommand cmd = DalFactory.GetDbCommand(string.Format(@"
SELECT e.ID AS ID
FROM Employees as e
INNER JOIN Employees_Locations_Profiles AS elp ON e.ID = elp.EmployeeId AND elp.LocationId = {0}
INNER JOIN Profiles AS p ON p.ID = elp.ProfileId AND p.{1} = 1
WHERE Deactivated = 0 AND UserName IS NOT NULL",
                EventLog.ROOT_LOCATION_ID,
                Permissions.editProfiles), mDbConnection))
            {
                using (var reader = cmd.ExecuteReader())
                {
                    var result = new List<int>();
                    while (reader.Read())
                        result.Add(Convert.ToInt32(reader["ID"]));

                    return result;
                }
            }
        }
    }
}
