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
    /// How many tools of a category an employee holds at a device.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfIssueRuleStat : ILoggable
    {
        [DataMember] public int CategoryId { get; set; }
        [DataMember] public int Count { get; set; }
        [DataMember] public int DeviceLocationId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(CategoryId)} = {CategoryId}; ");
            sb.Append($"{nameof(Count)} = {Count}; ");
            sb.Append($"{nameof(DeviceLocationId)} = {DeviceLocationId}; ");
            return sb.ToString();
        }
    }
}
