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
    /// A named device or service parameter; only the value field matching its kind is set.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfParameter : ILoggable
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public bool? ValueBoolean { get; set; }
        [DataMember] public DateTime? ValueDateTime { get; set; }
        [DataMember] public double? ValueDouble { get; set; }
        [DataMember] public int? ValueLong { get; set; }
        [DataMember] public string ValueText { get; set; }

        public WcfParameter()
        {
        }

        public WcfParameter(string name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
        {
            Name = name;
            ValueText = valueText;
            ValueDateTime = valueDateTime;
            ValueLong = valueLong;
            ValueDouble = valueDouble;
            ValueBoolean = valueBoolean;
        }

        public WcfParameter(ParameterNamesDevice name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
            : this(name.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        {
        }

        public WcfParameter(ParameterNamesService name, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
            : this(name.ToString(), valueText, valueDateTime, valueLong, valueDouble, valueBoolean)
        {
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Name)} = {Name}; ");
            sb.Append($"{nameof(ValueBoolean)} = {ValueBoolean}; ");
            sb.Append($"{nameof(ValueDateTime)} = {ValueDateTime}; ");
            sb.Append($"{nameof(ValueDouble)} = {ValueDouble}; ");
            sb.Append($"{nameof(ValueLong)} = {ValueLong}; ");
            sb.Append($"{nameof(ValueText)} = {ValueText}; ");
            return sb.ToString();
        }
    }
}
