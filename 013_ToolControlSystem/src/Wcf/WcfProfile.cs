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
    /// A named set of permissions that employees and groups get at locations.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfile : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public bool Delete { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public WcfPermission[] Permissions { get; set; }
        [DataMember] public bool Protected { get; set; }
        [DataMember] public int? ReplacementProfileId { get; set; }

        public string DisplayName => Name;

        /// <summary>
        /// Same name, protection, replacement and the same allowed state for every permission.
        /// </summary>
        public bool ProfilesMatch(WcfProfile other)
        {
            if (other == null) return false;
            if (!string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) || Protected != other.Protected
                || ReplacementProfileId != other.ReplacementProfileId)
            {
                return false;
            }
            var mine = (Permissions ?? new WcfPermission[0]).ToDictionary(p => p.Task, p => p.Allowed);
            var theirs = (other.Permissions ?? new WcfPermission[0]).ToDictionary(p => p.Task, p => p.Allowed);
            return mine.Count == theirs.Count && mine.All(p => theirs.TryGetValue(p.Key, out bool allowed) && allowed == p.Value);
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Permissions)} = [{string.Join(", ", Permissions?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(Protected)} = {Protected}; ");
            sb.Append($"{nameof(ReplacementProfileId)} = {ReplacementProfileId}; ");
            return sb.ToString();
        }
    }
}
