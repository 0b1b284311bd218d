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
    /// Profile ProfileID given to the employee or group TargetID at a location.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfileRelation : ILoggable
    {
        [DataMember] public int ProfileID { get; set; }
        [DataMember] public int TargetID { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ProfileID)} = {ProfileID}; ");
            sb.Append($"{nameof(TargetID)} = {TargetID}; ");
            return sb.ToString();
        }
    }
}
