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
    /// The profiles that profile ProfileId may grant.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfProfilesGrantingUpdate : ILoggable
    {
        [DataMember] public int ProfileId { get; set; }
        [DataMember] public WcfProfileGranting[] ProfilesGranted { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ProfileId)} = {ProfileId}; ");
            sb.Append($"{nameof(ProfilesGranted)} = [{string.Join(", ", ProfilesGranted?.Select(x => x?.LogInfo()) ?? new string[0])}]; ");
            return sb.ToString();
        }
    }
}
