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
    /// An id with the name shown for it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfNameId : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public string DisplayName { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }

        public WcfNameId()
        {
        }

        public WcfNameId(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(DisplayName)} = {DisplayName}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            return sb.ToString();
        }
    }
}
