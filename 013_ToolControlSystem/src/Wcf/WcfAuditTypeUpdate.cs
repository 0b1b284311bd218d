/*
 * Carries a change to one audit type: the audit type itself, a delete flag, and the ids of its
 * linked locations, status types and maintenance types. LogInfo builds a semicolon-separated
 * summary that includes the audit type's own text when present and lists each id array as
 * comma-separated values only when it is not null.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfAuditTypeUpdate
    {
        [DataMember]
        public WcfAuditType AuditType { get; set; }

        [DataMember]
        public bool Delete { get; set; }

        [DataMember]
        public int[] Locations { get; set; }

        [DataMember]
        public int[] StatusTypes { get; set; }

        [DataMember]
        public int[] MaintenanceTypes { get; set; }

        public string LogInfo()
        {
            var sb = new StringBuilder();

            if (AuditType != null)
                sb.Append(AuditType.LogInfo());

            sb.Append($"{nameof(Delete)} = {Delete}; ");
            if (Locations != null)
                sb.Append($"Locations: {String.Join(",", Locations)}; ");
            if (StatusTypes != null)
                sb.Append($"StatusTypes: {String.Join(",", StatusTypes)}; ");
            if (MaintenanceTypes != null)
                sb.Append($"MaintenanceTypes: {String.Join(",", MaintenanceTypes)}; ");

            return sb.ToString();
        }
    }
}
