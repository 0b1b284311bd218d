using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using Database;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using Xunit;

namespace Tests.ToolControlOperations
{
    /// <summary>
    /// Standard (self-contained) employee authentication against a database that 002 creates on
    /// SQLite, holding one employee whose access row the test puts there.
    /// </summary>
    public class AuthenticatorTests : IDisposable
    {
        private const string USER_NAME = "jdoe";
        private const string PASSWORD = "correct horse";
        private const int EMPLOYEE_ID = 500;

        private readonly string mDbPath = Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteConnection mConnection;

        public AuthenticatorTests()
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            mConnection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = mDbPath }.ToString());
            mConnection.Open();
            var tableCreation = new TableCreation(mConnection, TableCreation.DatabaseTargets.Admin);
            tableCreation.CreateDatabaseTablesFromScratch();
            tableCreation.DefaultTableInitialization(false);

            Execute(@"INSERT INTO Employees (ID, Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName, UserName, HomeLocationID)
                      VALUES (@id, 0, 'Doe', 'John', '', '', 'John Doe', @userName, @home)",
                ("@id", SqlDbType.Int, EMPLOYEE_ID), ("@userName", SqlDbType.NVarChar, USER_NAME), ("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
            const string salt = "employee-salt";
            Execute(@"INSERT INTO EmployeeAccess (EmployeeID, PwHash, PwSalt, NumFailedLogins, ForcePwChange)
                      VALUES (@id, @hash, @salt, 0, 0)",
                ("@id", SqlDbType.Int, EMPLOYEE_ID), ("@hash", SqlDbType.NVarChar, SaltedHasher.GetHash(PASSWORD, salt)), ("@salt", SqlDbType.NVarChar, salt));
        }

        public void Dispose()
        {
            mConnection.Dispose();
            SQLiteConnection.ClearAllPools();
            File.Delete(mDbPath);
        }

        private void Execute(string sql, params (string name, SqlDbType type, object value)[] parameters)
        {
            using (DbCommand command = DalFactory.GetDbCommand(sql, mConnection))
            {
                foreach (var (name, type, value) in parameters)
                {
                    command.Parameters.Add(DalFactory.GetDbParameter(name, type, value));
                }
                command.ExecuteNonQuery();
            }
        }

        private int FailedLogins()
        {
            using (DbCommand command = DalFactory.GetDbCommand("SELECT NumFailedLogins FROM EmployeeAccess WHERE EmployeeID = " + EMPLOYEE_ID, mConnection))
            {
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void RightPasswordSucceedsWrongOneFailsAndIsCounted()
        {
            var authenticator = new Authenticator();

            Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser(USER_NAME, "wrong", mConnection, out _));
            Assert.Equal(1, FailedLogins());

            Assert.Equal(AuthenticationResult.Authenticated, authenticator.AuthenticateUser(USER_NAME, PASSWORD, mConnection, out var employeeId));
            Assert.Equal(EMPLOYEE_ID, employeeId);
            // A successful login resets the count.
            Assert.Equal(0, FailedLogins());
        }
    }
}
