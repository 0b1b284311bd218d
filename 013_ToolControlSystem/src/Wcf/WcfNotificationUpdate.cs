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
    /// The e-mail and text notifications of an employee or group for a location.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfNotificationUpdate : ILoggable
    {
        [DataMember] public bool Delete { get; set; }
        [DataMember] public int? DestEmployeeId { get; set; }
        [DataMember] public int? DestGroupId { get; set; }
        [DataMember] public bool EmailAlerts { get; set; }
        [DataMember] public bool EmailAllStatuses { get; set; }
        [DataMember] public ToolStatuses[] EmailEvents { get; set; }
        [DataMember] public int SourceLocationId { get; set; }
        [DataMember] public bool TextAlerts { get; set; }
        [DataMember] public bool TextAllStatuses { get; set; }
        [DataMember] public ToolStatuses[] TextEvents { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId}; ");
            sb.Append($"{nameof(DestGroupId)} = {DestGroupId}; ");
            sb.Append($"{nameof(EmailAlerts)} = {EmailAlerts}; ");
            sb.Append($"{nameof(EmailAllStatuses)} = {EmailAllStatuses}; ");
            sb.Append($"{nameof(EmailEvents)} = [{string.Join(", ", EmailEvents ?? Enumerable.Empty<ToolStatuses>())}]; ");
            sb.Append($"{nameof(SourceLocationId)} = {SourceLocationId}; ");
            sb.Append($"{nameof(TextAlerts)} = {TextAlerts}; ");
            sb.Append($"{nameof(TextAllStatuses)} = {TextAllStatuses}; ");
            sb.Append($"{nameof(TextEvents)} = [{string.Join(", ", TextEvents ?? Enumerable.Empty<ToolStatuses>())}]; ");
            return sb.ToString();
        }
    }
}
