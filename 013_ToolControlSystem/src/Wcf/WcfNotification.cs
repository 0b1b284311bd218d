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
    /// A notification subscription of an employee or group, one status per row.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfNotification : ILoggable
    {
        [DataMember] public bool Alerts { get; set; }
        [DataMember] public bool AllStatuses { get; set; }
        [DataMember] public int? DestEmployeeId { get; set; }
        [DataMember] public int? DestGroupId { get; set; }
        [DataMember] public bool SendEmail { get; set; }
        [DataMember] public bool SendText { get; set; }
        [DataMember] public int SourceLocationId { get; set; }
        [DataMember] public int? StatusId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Alerts)} = {Alerts}; ");
            sb.Append($"{nameof(AllStatuses)} = {AllStatuses}; ");
            sb.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId}; ");
            sb.Append($"{nameof(DestGroupId)} = {DestGroupId}; ");
            sb.Append($"{nameof(SendEmail)} = {SendEmail}; ");
            sb.Append($"{nameof(SendText)} = {SendText}; ");
            sb.Append($"{nameof(SourceLocationId)} = {SourceLocationId}; ");
            sb.Append($"{nameof(StatusId)} = {StatusId}; ");
            return sb.ToString();
        }
    }
}
