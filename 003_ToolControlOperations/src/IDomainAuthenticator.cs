using System.Collections.Generic;

namespace ToolControlOperations
{
    public interface IDomainAuthenticator
    {
        bool Authenticate(IEnumerable<string> domainNames, string userName, string password);
    }
}
