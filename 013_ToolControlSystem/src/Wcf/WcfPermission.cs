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
    /// One permission of a profile and whether the profile allows it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPermission : ILoggable
    {
        [DataMember] public Permissions Task { get; set; }
        [DataMember] public bool Allowed { get; set; }

        public WcfPermission()
        {
        }

        public WcfPermission(Permissions task, bool allowed)
        {
            Task = task;
            Allowed = allowed;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Task)} = {Task}; ");
            sb.Append($"{nameof(Allowed)} = {Allowed}; ");

            return sb.ToString();
        }
    }
}
