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
    /// A location with its configuration, profiles, audit types and favorites.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocationUpdate : ILoggable
    {
        [DataMember] public List<int> AuditTypeIds { get; set; }
        [DataMember] public WcfConfig Configuration { get; set; }
        [DataMember] public bool DeactivateToolsOfDeactivatedDevice { get; set; }
        [DataMember] public List<WcfProfileRelation> EmployeeProfiles { get; set; }
        [DataMember] public List<WcfProfileRelation> GroupProfiles { get; set; }
        [DataMember] public WcfLocation Location { get; set; }
        [DataMember] public List<int> LocationFavoriteIds { get; set; }
        [DataMember] public int? ParentId { get; set; }
        [DataMember] public WcfToolQuantityMonitor[] ToolQuantityMonitors { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(AuditTypeIds)} = [{string.Join(", ", AuditTypeIds ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(Configuration)} = {Configuration?.LogInfo()}; ");
            sb.Append($"{nameof(DeactivateToolsOfDeactivatedDevice)} = {DeactivateToolsOfDeactivatedDevice}; ");
            sb.Append($"{nameof(EmployeeProfiles)} = [{string.Join(", ", EmployeeProfiles?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(GroupProfiles)} = [{string.Join(", ", GroupProfiles?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(Location)} = {Location?.LogInfo()}; ");
            sb.Append($"{nameof(LocationFavoriteIds)} = [{string.Join(", ", LocationFavoriteIds ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(ParentId)} = {ParentId}; ");
            sb.Append($"{nameof(ToolQuantityMonitors)} = [{string.Join(", ", ToolQuantityMonitors?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            return sb.ToString();
        }
    }
}
