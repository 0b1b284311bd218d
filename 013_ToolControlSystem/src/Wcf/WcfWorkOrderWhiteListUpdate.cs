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
    /// The work orders that may be entered.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfWorkOrderWhiteListUpdate : ILoggable
    {
        [DataMember] public string[] WhiteList { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(WhiteList)} = [{string.Join(", ", WhiteList ?? Enumerable.Empty<string>())}]; ");
            return sb.ToString();
        }
    }
}
