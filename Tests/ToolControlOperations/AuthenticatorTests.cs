using System;
using System.Data;
using System.Data.Common;
using Database;
using Tests.Database;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using Xunit;

namespace Tests.ToolControlOperations
{
    /// <summary>
    /// Standard (self-contained) employee authentication against a service database that 002
    /// creates on SQLite, holding one employee whose access row the test puts there.
    /// </summary>
    [Collection("Database")]
    public class AuthenticatorTests : IDisposable
    {
        private const string USER_NAME = "jdoe";
        private const string PASSWORD = "correct horse";
        private const int EMPLOYEE_ID = 500;

        private readonly TestDatabase mDatabase = new TestDatabase();

        public AuthenticatorTests()
        {
            // EmployeeAccess is only in the service schema. Its tables are made on SQLite; its
            // default rows are written with SQL Server statements, so the test puts its own rows.
            new TableCreation(mDatabase.Connection, TableCreation.DatabaseTargets.Service).CreateDatabaseTablesFromScratch();

            Execute("INSERT INTO Locations (ID, Deactivated, Name, LocationType) VALUES (@home, 0, 'Root', 0)",
                ("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
            Execute(@"INSERT INTO Employees (ID, Deactivated, LastName, FirstName, MiddleInitial, Title, DisplayName, UserName, HomeLocationID)
                      VALUES (@id, 0, 'Doe', 'John', '', '', 'John Doe', @userName, @home)",
                ("@id", SqlDbType.Int, EMPLOYEE_ID), ("@userName", SqlDbType.NVarChar, USER_NAME), ("@home", SqlDbType.Int, EventLog.ROOT_LOCATION_ID));
            const string salt = "ZW1wbG95ZWUtc2FsdA=="; // base 64, as the salts are stored
            Execute(@"INSERT INTO EmployeeAccess (EmployeeID, PwHash, PwSalt, NumFailedLogins, ForcePwChange)
                      VALUES (@id, @hash, @salt, 0, 0)",
                ("@id", SqlDbType.Int, EMPLOYEE_ID), ("@hash", SqlDbType.NVarChar, SaltedHasher.GetHash(PASSWORD, salt)), ("@salt", SqlDbType.NVarChar, salt));
        }

        public void Dispose()
        {
            mDatabase.Dispose();
        }

        private void Execute(string sql, params (string name, SqlDbType type, object value)[] parameters)
        {
            using (DbCommand command = DalFactory.GetDbCommand(sql, mDatabase.Connection))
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
            using (DbCommand command = DalFactory.GetDbCommand("SELECT NumFailedLogins FROM EmployeeAccess WHERE EmployeeID = @id", mDatabase.Connection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@id", SqlDbType.Int, EMPLOYEE_ID));
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        [Fact]
        public void RightPasswordSucceedsWrongOneFailsAndIsCounted()
        {
            var authenticator = new Authenticator();

            Assert.Equal(AuthenticationResult.NotAuthenticated, authenticator.AuthenticateUser(USER_NAME, "wrong", mDatabase.Connection, out _));
            Assert.Equal(1, FailedLogins());

            Assert.Equal(AuthenticationResult.Authenticated, authenticator.AuthenticateUser(USER_NAME, PASSWORD, mDatabase.Connection, out var employeeId));
            Assert.Equal(EMPLOYEE_ID, employeeId);
            // A successful login resets the count.
            Assert.Equal(0, FailedLogins());
        }
    }
}
