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
    /// A tool of the legacy system and the tool it became.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfLegacyTool : ILoggable
    {
        [DataMember] public int LegacyId { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public int ToolId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LegacyId)} = {LegacyId}; ");
            sb.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            return sb.ToString();
        }
    }
}
