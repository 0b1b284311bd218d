/*
 * Checks a user name and password against a list of Windows domains in order and stops at the
 * first domain that accepts them.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;

namespace ToolControlOperations
{
    public class DomainAuthenticator : IDomainAuthenticator
    {
        public bool Authenticate(IEnumerable<string> domainNames, string userName, string password)
        {
            foreach (string domainName in domainNames)
            {
                try
                {
                    // A domain that cannot be reached logs a warning, and any other exception logs
                    // an error. In both cases the next domain is tried instead of failing
                    // outright.
                    using (var principalContext = new PrincipalContext(ContextType.Domain, domainName))
                    {
                        if (principalContext.ValidateCredentials(userName, password))
                            return true;
                    }
                }
                catch (PrincipalServerDownException)
                {
                    Common.Log.Write(Common.Log.Type.Warning,
                        "Could not reach {0} domain to authenticate", domainName);
                }
                catch (Exception e)
                {
                    {
                        Common.Log.Write(Common.Log.Type.Error,
                            "Could not authenticate {0} {1}", domainName, e);
                    }
                }
            }
            // Reached when no domain accepted the credentials, including when the list is empty.
            return false;
        }
    }
}
