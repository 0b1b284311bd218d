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
    /// A badge an employee may use until EndTime.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTemporaryBadge : ILoggable
    {
        [DataMember] public string Badge { get; set; }
        [DataMember] public int EmployeeId { get; set; }
        [DataMember] public DateTime EndTime { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Badge)} = {Badge}; ");
            sb.Append($"{nameof(EmployeeId)} = {EmployeeId}; ");
            sb.Append($"{nameof(EndTime)} = {EndTime}; ");
            return sb.ToString();
        }
    }
}
