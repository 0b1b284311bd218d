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
    /// One row of the location tree closure: Ancestor is Depth levels above Descendant.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLocationClosure : ILoggable
    {
        [DataMember] public int Ancestor { get; set; }
        [DataMember] public int Depth { get; set; }
        [DataMember] public int Descendant { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Ancestor)} = {Ancestor}; ");
            sb.Append($"{nameof(Depth)} = {Depth}; ");
            sb.Append($"{nameof(Descendant)} = {Descendant}; ");
            return sb.ToString();
        }
    }
}
