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
    /// A group with its members and its profiles at locations.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfGroupUpdate : ILoggable
    {
        [DataMember] public List<int> Employees { get; set; }
        [DataMember] public WcfGroup Group { get; set; }
        [DataMember] public List<WcfProfileRelation> LocationProfiles { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Employees)} = [{string.Join(", ", Employees ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(Group)} = {Group?.LogInfo()}; ");
            sb.Append($"{nameof(LocationProfiles)} = [{string.Join(", ", LocationProfiles?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            return sb.ToString();
        }
    }
}
