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
    /// A report sent on a schedule to an employee or group.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfScheduledReport : ILoggable, I_IdObject
    {
        [DataMember] public ReportAttachmentTypes AttachmentType { get; set; }
        [DataMember] public string DateTimeFormat { get; set; }
        [DataMember] public int? DayOfMonth { get; set; }
        [DataMember] public int? DayOfWeek { get; set; }
        [DataMember] public bool Delete { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int? DestEmployeeId { get; set; }
        [DataMember] public int? DestGroupId { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public Languages Language { get; set; }
        [DataMember] public int LocationId { get; set; }
        [DataMember] public int? ReportCustomId { get; set; }
        [DataMember] public ReportTypes? ReportStandardId { get; set; }
        [DataMember] public int TimeOfDayMinutes { get; set; }
        [DataMember] public string TimeZoneId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(AttachmentType)} = {AttachmentType}; ");
            sb.Append($"{nameof(DateTimeFormat)} = {DateTimeFormat}; ");
            sb.Append($"{nameof(DayOfMonth)} = {DayOfMonth}; ");
            sb.Append($"{nameof(DayOfWeek)} = {DayOfWeek}; ");
            sb.Append($"{nameof(Delete)} = {Delete}; ");
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(DestEmployeeId)} = {DestEmployeeId}; ");
            sb.Append($"{nameof(DestGroupId)} = {DestGroupId}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Language)} = {Language}; ");
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(ReportCustomId)} = {ReportCustomId}; ");
            sb.Append($"{nameof(ReportStandardId)} = {ReportStandardId}; ");
            sb.Append($"{nameof(TimeOfDayMinutes)} = {TimeOfDayMinutes}; ");
            sb.Append($"{nameof(TimeZoneId)} = {TimeZoneId}; ");
            return sb.ToString();
        }
    }
}
