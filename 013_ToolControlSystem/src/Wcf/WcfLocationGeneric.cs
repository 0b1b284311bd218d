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
    /// A generic (work) location that templates and tool parent/child links refer to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocationGeneric : ILoggable, IActiveScreenObject, I_IdObject
    {
        [DataMember] public bool Deactivated { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public LocationGenericTypes Types { get; set; }

        public WcfLocationGeneric()
        {
        }

        public WcfLocationGeneric(int id, string name, LocationGenericTypes types)
        {
            Id = id;
            Name = name;
            Types = types;
        }

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Deactivated)} = {Deactivated}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(Types)} = {Types}; ");
            return sb.ToString();
        }
    }
}
