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
    /// A link between two rows, as held by the junction tables (for example employee and certification).
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfIdRelation : ILoggable
    {
        [DataMember] public int Id1 { get; set; }
        [DataMember] public int Id2 { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Id1)} = {Id1}; ");
            sb.Append($"{nameof(Id2)} = {Id2}; ");
            return sb.ToString();
        }
    }
}
