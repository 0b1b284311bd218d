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
    /// A work shift: the days (DayCode) and the minutes of the day it spans.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfShift : ILoggable, IScreenObject, I_IdObject
    {
        [DataMember] public int DayCode { get; set; }
        [DataMember] public bool Delete { get; set; }
        [DataMember] public int EndTime { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int StartTime { get; set; }

        public string DisplayName => Name;

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(DayCode)} = {DayCode}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(EndTime)} = {EndTime}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(StartTime)} = {StartTime}; ");
            return sb.ToString();
        }
    }
}
