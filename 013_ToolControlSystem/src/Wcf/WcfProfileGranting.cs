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
    /// Profile GrantingProfileId may grant profile TargetProfileId.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfileGranting : ILoggable
    {
        [DataMember] public int GrantingProfileId { get; set; }
        [DataMember] public int TargetProfileId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(GrantingProfileId)} = {GrantingProfileId}; ");
            sb.Append($"{nameof(TargetProfileId)} = {TargetProfileId}; ");
            return sb.ToString();
        }
    }
}
