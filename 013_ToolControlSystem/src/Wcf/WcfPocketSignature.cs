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
    /// The trained image signature of a pocket.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPocketSignature : ILoggable
    {
        [DataMember] public string Constants { get; set; }
        [DataMember] public int PocketID { get; set; }
        [DataMember] public string Signature { get; set; }
        [DataMember] public DateTime TimeUpdated { get; set; }
        [DataMember] public PocketTrainingTypes TrainingType { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Constants)} = {Constants}; ");
            sb.Append($"{nameof(PocketID)} = {PocketID}; ");
            sb.Append($"{nameof(Signature)} = {Signature}; ");
            sb.Append($"{nameof(TimeUpdated)} = {TimeUpdated}; ");
            sb.Append($"{nameof(TrainingType)} = {TrainingType}; ");
            return sb.ToString();
        }
    }
}
