using System.Reflection;
using Database;
using Database.Update;
using Tests.Database;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlGUI
{
    /// <summary>
    /// The admin log-in as the service answers it: the stored default authentication mode runs the
    /// Authenticator, and LoginOverlayVM turns its results into the texts the overlay shows.
    /// </summary>
    [Collection("Database")]
    public class LoginResultTests
    {
        [Fact]
        public void RightAndWrongPasswordGiveDeclaredResultsThatTheOverlayShows()
        {
            using (var db = new TestDatabase())
            {
                new TableCreation(db.Connection, TableCreation.DatabaseTargets.Service).CreateDatabaseTablesFromScratch();
                var parameters = new ServiceParametersDb(db.Connection);
                parameters.ValidateServiceParameters();
                new LocationDb(db.Connection, false).Add(new WcfLocation { Id = EventLog.ROOT_LOCATION_ID, Name = "Root" });
                var employee = new WcfEmployee { Id = 7, LastName = "Doe", UserName = "jdoe", HomeLocationId = EventLog.ROOT_LOCATION_ID };
                employee.DisplayNameRefresh();
                new EmployeeDb(db.Connection, false).Add(employee);
                const string salt = "bG9naW4tdGVzdA=="; // base 64, as the salts are stored
                new EmployeeAccessDb(db.Connection).Add(new WcfEmployeeAccess { EmployeeId = 7, PwHash = SaltedHasher.GetHash("secret", salt), PwSalt = salt });

                var authenticator = new Authenticator { AuthenticationParametersCurrent = parameters.GetAuthenticationParams() };
                var right = authenticator.AuthenticateUser("jdoe", "secret", db.Connection, out _);
                var wrong = authenticator.AuthenticateUser("jdoe", "wrong", db.Connection, out _);

                Assert.Equal(AuthenticationMode.SelfContained, authenticator.AuthenticationParametersCurrent.Mode);
                Assert.Equal(AuthenticationResult.Authenticated, right);
                Assert.Equal(AuthenticationResult.NotAuthenticated, wrong);
                var feedback = typeof(LoginOverlayVM).GetMethod("ConvertResultToFeedbackText", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.Equal(GUIStrings.Success, feedback.Invoke(null, new object[] { right }));
                Assert.Equal(GUIStrings.LoginFailed, feedback.Invoke(null, new object[] { wrong }));
            }
        }
    }
}
