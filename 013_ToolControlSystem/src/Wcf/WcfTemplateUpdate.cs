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
    /// A template with its generic locations.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTemplateUpdate : ILoggable
    {
        [DataMember] public bool Delete { get; set; }
        [DataMember] public WcfTemplateGenericJunction[] Generics { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Generics)} = [{string.Join(", ", Generics?.Select(x => x.LogInfo()) ?? new string[0])}]; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            return sb.ToString();
        }
    }
}
