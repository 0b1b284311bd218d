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
    /// A location template: the generic locations a location offers.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTemplate : ILoggable, IScreenObject, I_IdObject
    {
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }

        public WcfTemplate()
        {
        }

        public WcfTemplate(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            return sb.ToString();
        }
    }
}
