using System;
using System.Data.Common;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text.RegularExpressions;
using Common;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations
{
    public class Authenticator
    {
        /// <summary>
        /// Mode and UserDomains drive every call. Both constructors start in SelfContained mode, so
        /// callers must set this before domain or Windows-user logins take effect.
        /// </summary>
        public AuthenticationParameters AuthenticationParametersCurrent { get; set; }

        /// <summary>
        /// The default constructor uses DomainAuthenticator, which queries real domains. The second
        /// constructor accepts a substitute such as DomainAuthenticatorTest.
        /// </summary>
        private IDomainAuthenticator mDomainAuthenticator;

        public Authenticator()
        {
            AuthenticationParametersCurrent = new AuthenticationParameters { Mode = AuthenticationMode.SelfContained };
            mDomainAuthenticator = new DomainAuthenticator();
        }

        public Authenticator(IDomainAuthenticator domainAuthenticator)
        {
            AuthenticationParametersCurrent = new AuthenticationParameters { Mode = AuthenticationMode.SelfContained };
            mDomainAuthenticator = domainAuthenticator;
        }

        public AuthenticationResult AuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            // The out parameter must be assigned before the early return below.
            employeeId = -1;

            if (string.IsNullOrEmpty(userName))
                return AuthenticationResult.NotAuthenticated;

            switch (AuthenticationParametersCurrent.Mode)
            {
                case AuthenticationMode.SelfContained:
                    return StandardAuthenticateUser(userName, password, dbConnection, out employeeId);
                case AuthenticationMode.CurrentWindowsUser:
                    if (string.IsNullOrEmpty(password)) return CurrentWindowsUserAuthenticateUser(userName, dbConnection, out employeeId);
                    else return DomainAuthenticateUser(userName, password, dbConnection, out employeeId);
                case AuthenticationMode.DomainBased:
                    return DomainAuthenticateUser(userName, password, dbConnection, out employeeId);
                default:
                    // An unknown mode throws rather than quietly returning NotAuthenticated.
                    throw new NotImplementedException(
                        string.Format("Authentication mode {0} not implemented",
                                    AuthenticationParametersCurrent.Mode));
            }
        }

        private AuthenticationResult StandardAuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            employeeId = -1;

            // An empty password is rejected before any database lookup.
            if (string.IsNullOrEmpty(password)) return AuthenticationResult.NotAuthenticated;

            var viewEmployee = new EmployeeDb(dbConnection, true);
            // GetIdForUserName yields -1 when no employee has that name.
            employeeId = viewEmployee.GetIdForUserName(userName);
            if (employeeId == -1) return AuthenticationResult.NotAuthenticated;


            var viewEmployeeAccess = new EmployeeAccessDb(dbConnection);

            var employeeAccess = viewEmployeeAccess.GetById(employeeId);
            if (employeeAccess == null) return AuthenticationResult.NotAuthenticated;

            // The hash is recomputed with the per-user salt from the access row.
            // GetForAuthenticatedUser returns a row only when both the user name and the hash
            // match.
            var pwHash = SaltedHasher.GetHash(password, employeeAccess.PwSalt);
            var pwHashDbSource = viewEmployeeAccess.GetForAuthenticatedUser(userName, pwHash);
            if (pwHashDbSource == null)
            {
                // The mismatch is recorded against the employee before rejecting. employeeId keeps
                // the found id here rather than -1.
                viewEmployeeAccess.UpdateForFailedLogin(employeeId);
                return AuthenticationResult.NotAuthenticated;
            }

            employeeId = pwHashDbSource.EmployeeId;

            // This returns before UpdateForSuccessfulLogin, so a login that needs a password
            // change is not recorded as successful.
            if (pwHashDbSource.ForcePwChange) return AuthenticationResult.PasswordChangeRequired;

            viewEmployeeAccess.UpdateForSuccessfulLogin(employeeId);

            return AuthenticationResult.Authenticated;
        }

        private AuthenticationResult DomainAuthenticateUser(string userName, string password, DbConnection dbConnection, out int employeeId)
        {
            if (!mDomainAuthenticator.Authenticate(AuthenticationParametersCurrent.UserDomains, userName, password))
            {
                employeeId = -1;
                return AuthenticationResult.NotAuthenticated;
            }
            var viewEmployee = new EmployeeDb(dbConnection, true);
            employeeId = viewEmployee.GetIdForUserName(userName);
            // Valid credentials with no matching employee get their own result, and employeeId
            // stays -1.
            if (employeeId == -1) return AuthenticationResult.AuthenticatedButNotInSystem;
            return AuthenticationResult.Authenticated;
        }

        public static bool GetCurrentWindowsUserNameAndDomain(string windowsIdentity, out string userName, out string domainName)
        {
            string[] parts = Regex.Split(windowsIdentity, @"\\");
            if (parts.Count() < 2)
            {
                userName = null;
                domainName = null;
                return false;
            }
            else
            {
                domainName = parts[0];
                userName = parts[1];
                return true;
            }
        }

        private AuthenticationResult CurrentWindowsUserAuthenticateUser(string userNamePlusDomain, DbConnection dbConnection, out int employeeId)
        {
            string userName;
            string domainName;
            if (GetCurrentWindowsUserNameAndDomain(userNamePlusDomain, out userName, out domainName)) 
            {
                employeeId = CurrentWindowsUserAuthenticateUser(userName, domainName, dbConnection);
            }
            else
            {
                employeeId = -1;
            }
            if (employeeId == -1) return AuthenticationResult.NotAuthenticated;
            return AuthenticationResult.Authenticated;
        }

        private int CurrentWindowsUserAuthenticateUser(string userName, string domainName, DbConnection dbConnection)
        {
            // The domain is compared case-insensitively against UserDomains. No password is
            // checked on this path.
            if (!AuthenticationParametersCurrent.UserDomains.Any(ud => string.Equals(ud, domainName, StringComparison.OrdinalIgnoreCase)))
            {
                return -1;
            }
            var viewEmployee = new EmployeeDb(dbConnection, true);
            return viewEmployee.GetIdForUserName(userName);
        }
    }
}
