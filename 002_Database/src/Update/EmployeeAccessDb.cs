/*
 * Stores and queries each employee's login credentials and login bookkeeping in the EmployeeAccess
 * table, one row per employee id, through a caller-owned DbConnection shared by every command. Add
 * and Update share one parameter builder, and both readers map rows through one extractor that
 * turns database nulls into C# nulls for the nullable fields. Login handling is split across
 * calls: GetForAuthenticatedUser finds the row that matches a user name and stored hash, and the
 * caller then records the outcome with UpdateForSuccessfulLogin or UpdateForFailedLogin.
 */
using System;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class EmployeeAccessDb
    {
        private readonly DbConnection mDbConnection;
        public const int EMPLOYEE_PASSWORD_MINIMUM_LENGTH = 6;

        public EmployeeAccessDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfEmployeeAccess access)
        {
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO EmployeeAccess
            (
                EmployeeID,
                PwHash,
                PwSalt,
                NumFailedLogins,
                LastLogin,
                LastPwChange,
                ForcePwChange
            )
            VALUES
            (
                @employeeId,
                @pwHash,
                @pwSalt,
                @numFailedLogins,
                @lastLogin,
                @lastPwChange,
                @forcePwChange
            )", mDbConnection))
            {
                AddParameters(command, access);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites all credential and bookkeeping fields for one employee id; the id itself cannot
        /// be changed this way, and an id with no row changes nothing.
        /// </summary>
        public void Update(WcfEmployeeAccess access)
        {
            using (var command = DalFactory.GetDbCommand(
                @"UPDATE EmployeeAccess
            SET
                PwHash = @pwHash,
                PwSalt = @pwSalt,
                NumFailedLogins = @numFailedLogins,
                LastLogin = @lastLogin,
                LastPwChange = @lastPwChange,
                ForcePwChange = @forcePwChange
            WHERE EmployeeAccess.EmployeeID = @employeeID", mDbConnection))
            {
                AddParameters(command, access);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Unset login dates are sent as DBNull; the cast to object lets the ?? operator combine a
        /// DateTime? with DBNull.Value.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfEmployeeAccess access)
        {
            command.Parameters.Add(DalFactory.GetDbParameter(
                "@employeeId", SqlDbType.Int, access.EmployeeId));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@pwHash", SqlDbType.VarChar, access.PwHash));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@pwSalt", SqlDbType.VarChar, access.PwSalt));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@numFailedLogins", SqlDbType.Int, access.NumFailedLogins));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@lastLogin", SqlDbType.DateTime, access.LastLogin ?? (object)DBNull.Value));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@lastPwChange", SqlDbType.DateTime, access.LastPwChange ?? (object)DBNull.Value));

            command.Parameters.Add(DalFactory.GetDbParameter(
                "@forcePwChange", SqlDbType.Bit, access.ForcePwChange));

        }

        /// <summary>
        /// Delete can be called for any employee ID - the database does not prevent against sending a bogus 
        /// ID that does not exist in the database.  The calling class must send a valid existing ID.
        /// </summary>
        /// <param name="employeeId">ID of the Employee to remove</param>
        public void Delete(int employeeId)
        {
            // Removes only the EmployeeAccess row; the Employees row with the same id is not
            // touched by this statement.
            using (var command = DalFactory.GetDbCommand(
                @"DELETE FROM EmployeeAccess WHERE EmployeeId = @targetId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Null when the employee has no access row.
        /// </summary>
        public WcfEmployeeAccess GetById(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT * FROM EmployeeAccess WHERE EmployeeID = @employeeId", mDbConnection))
            {
                command.Parameters.Add(
                    DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));

                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? ExtractFromDataReader(reader) : null;
                }
            }
        }

        /// <summary>
        /// Blank or whitespace user names and empty passwords return null without a query, but a
        /// password made only of spaces still reaches the database. The password argument is
        /// compared for exact equality with the stored PwHash column, so callers must pass it in
        /// the form in which it was stored; no hashing or salting is done here.
        /// </summary>
        public WcfEmployeeAccess GetForAuthenticatedUser(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrEmpty(password))
            {
                return null;
            }

            // The join resolves the user name through Employees; the extra UserName column is not
            // read by ExtractFromDataReader.
            using (var command = DalFactory.GetDbCommand(
                @"  SELECT ea.*, e.UserName
                    FROM EmployeeAccess AS ea 
                    INNER JOIN Employees AS e ON e.ID = ea.EmployeeID  
                    WHERE UserName = @userName AND PwHash = @password", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter(
                    "@userName", SqlDbType.NVarChar, userName));

                command.Parameters.Add(DalFactory.GetDbParameter(
                    "@password", SqlDbType.NVarChar, password));

                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? ExtractFromDataReader(reader) : null;
                }
            }
        }

        /// <summary>
        /// Resets the failure counter to zero and stamps LastLogin with the current UTC time.
        /// </summary>
        public void UpdateForSuccessfulLogin(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"  UPDATE EmployeeAccess
                    SET NumFailedLogins = 0, LastLogin = @logInTime
                    WHERE employeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(
                    DalFactory.GetDbParameter("@logInTime", SqlDbType.DateTime, DateTime.UtcNow));

                command.Parameters.Add(
                    DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Increments in SQL rather than reading and writing back the count, so 2 becomes 3 in a
        /// single statement; no limit or lockout is applied here.
        /// </summary>
        public void UpdateForFailedLogin(int employeeId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"  UPDATE EmployeeAccess
                    SET NumFailedLogins = NumFailedLogins + 1
                    WHERE employeeId = @employeeId", mDbConnection))
            {
                command.Parameters.Add(
                    DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only PwHash, PwSalt, LastLogin and LastPwChange are checked for DBNull; EmployeeID,
        /// NumFailedLogins and ForcePwChange are converted directly and so must hold values.
        /// </summary>
        private static WcfEmployeeAccess ExtractFromDataReader(DbDataReader dr)
        {
            return new WcfEmployeeAccess
            {
                EmployeeId = Convert.ToInt32(dr["EmployeeID"]),
                PwHash = Convert.IsDBNull(dr["PwHash"]) ? null : Convert.ToString(dr["PwHash"]),
                PwSalt = Convert.IsDBNull(dr["PwSalt"]) ? null : Convert.ToString(dr["PwSalt"]),
                NumFailedLogins = Convert.ToInt32(dr["NumFailedLogins"]),
                LastLogin  = Convert.IsDBNull(dr["LastLogin"]) ? null : (DateTime?)Convert.ToDateTime(dr["LastLogin"]),
                LastPwChange = Convert.IsDBNull(dr["LastPwChange"]) ? null : (DateTime?)Convert.ToDateTime(dr["LastPwChange"]),
                ForcePwChange = Convert.ToBoolean(dr["ForcePwChange"])
            };
        }
    }
}
