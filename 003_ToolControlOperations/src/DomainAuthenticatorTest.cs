using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlOperations
{
    public class DomainAuthenticatorTest : IDomainAuthenticator
    {
        string mExpectedUserName;
        string mExpectedPassword;

        public DomainAuthenticatorTest(string expectedUserName, string expectedPassword)
        {
            mExpectedUserName = expectedUserName;
            mExpectedPassword = expectedPassword;
        }

        public bool Authenticate(IEnumerable<string> domainNames, string userName, string password)
        {
            // Null arguments throw NullReferenceException explicitly.
            if (domainNames == null)
                throw new NullReferenceException("domainNames should not be null");
            if (userName == null)
                throw new NullReferenceException("userName should not be null");
            if (password == null)
                throw new NullReferenceException("password should not be null");
            // Requires at least one domain, of any name, plus exact case-sensitive matches of both
            // the user name and the password.
            return domainNames.Count() > 0 &&
                   userName == mExpectedUserName && password == mExpectedPassword;
        }
    }
}
