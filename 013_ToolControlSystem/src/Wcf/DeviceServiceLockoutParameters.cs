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
    /// The access code of the device service menu and its lockout after failed attempts.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeviceServiceLockoutParameters : ILoggable
    {
        [DataMember] public string Access { get; set; }
        [DataMember] public int AllowedAttempts { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public int LockoutDuration { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Access)} = {Access}; ");
            sb.Append($"{nameof(AllowedAttempts)} = {AllowedAttempts}; ");
            sb.Append($"{nameof(Enabled)} = {Enabled}; ");
            sb.Append($"{nameof(LockoutDuration)} = {LockoutDuration}; ");
            return sb.ToString();
        }
    }
}
