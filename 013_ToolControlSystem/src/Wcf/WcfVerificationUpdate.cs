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
    /// A verification with the master tools it applies to on issue and on return.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfVerificationUpdate : ILoggable
    {
        [DataMember] public bool Delete { get; set; }
        [DataMember] public int[] MasterToolIdsForIssue { get; set; }
        [DataMember] public int[] MasterToolIdsForReturn { get; set; }
        [DataMember] public WcfVerification Verification { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(MasterToolIdsForIssue)} = [{string.Join(", ", MasterToolIdsForIssue ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(MasterToolIdsForReturn)} = [{string.Join(", ", MasterToolIdsForReturn ?? Enumerable.Empty<int>())}]; ");
            sb.Append($"{nameof(Verification)} = {Verification?.LogInfo()}; ");
            return sb.ToString();
        }
    }
}
