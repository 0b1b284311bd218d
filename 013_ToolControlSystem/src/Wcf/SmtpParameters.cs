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
    /// The mail server the service sends its mails through.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SmtpParameters : ILoggable
    {
        [DataMember] public bool Enable { get; set; }
        [DataMember] public string FromAddress { get; set; }
        [DataMember] public string FromName { get; set; }
        [DataMember] public string HostName { get; set; }
        [DataMember] public int HostPort { get; set; }
        [DataMember] public bool UseSsl { get; set; }
        [DataMember] public string UserName { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Enable)} = {Enable}; ");
            sb.Append($"{nameof(FromAddress)} = {FromAddress}; ");
            sb.Append($"{nameof(FromName)} = {FromName}; ");
            sb.Append($"{nameof(HostName)} = {HostName}; ");
            sb.Append($"{nameof(HostPort)} = {HostPort}; ");
            sb.Append($"{nameof(UseSsl)} = {UseSsl}; ");
            sb.Append($"{nameof(UserName)} = {UserName}; ");
            return sb.ToString();
        }
    }
}
