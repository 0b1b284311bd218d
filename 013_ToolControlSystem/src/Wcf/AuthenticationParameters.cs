using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// How employees authenticate at the admin client and the devices.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AuthenticationParameters : ILoggable
    {
        [DataMember] public string EmployeeUserName { get; set; }
        [DataMember] public AuthenticationMode Mode { get; set; }
        [DataMember] public string[] UserDomains { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(EmployeeUserName)} = {EmployeeUserName}; ");
            sb.Append($"{nameof(Mode)} = {Mode}; ");
            sb.Append($"{nameof(UserDomains)} = [{string.Join(", ", UserDomains ?? Enumerable.Empty<string>())}]; ");
            return sb.ToString();
        }
    }
}
