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
        /// <summary>
        /// The employee whose login is set with this update; null when the login is left as it is.
        /// </summary>
        [DataMember] public int? EmployeeId { get; set; }
        [DataMember] public string EmployeeUserName { get; set; }
        /// <summary>
        /// The password hash, password or domain that goes with EmployeeUserName, by Mode.
        /// </summary>
        [DataMember] public string Login { get; set; }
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
