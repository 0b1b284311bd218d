/*
 * Describes a stored report for WCF transfer: its ID, name, description, type, optional owner,
 * payload text and a delete flag. The public constructor sets every member at once, while the
 * private parameterless one is left for serialization. LogInfo writes each field as "name = value;
 * " but reports only the payload's length.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using System;
using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfReport : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public ReportTypes ReportType { get; set; }

        /// <summary>
        /// A null Owner prints as an empty value after "Owner = " in LogInfo.
        /// </summary>
        [DataMember]
        public int? Owner { get; set; }

        public WcfReport(int id, string name, string description, ReportTypes reportType, int? owner, string data, bool delete)
        {
            Id = id;
            Name = name;
            Description = description;
            ReportType = reportType;
            Owner = owner;
            Data = data;
            Delete = delete;
        }

        [DataMember]
        public string Data { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
        public bool Delete { get; set; }

        private WcfReport()
        {
        }

        public string LogInfo()
        {
            var logInfo = new StringBuilder();
            logInfo.Append($"{nameof(Id)} = {Id}; ");
            logInfo.Append($"{nameof(Name)} = {Name}; ");
            logInfo.Append($"{nameof(Description)} = {Description}; ");
            logInfo.Append($"{nameof(ReportType)} = {ReportType}; ");
            logInfo.Append($"{nameof(Owner)} = {Owner}; ");
            // A 500-character payload logs as "Data Length = 500; ", keeping the payload itself
            // out of the log; a null Data leaves the entry out entirely.
            if (Data != null)
            {
                logInfo.Append($"{nameof(Data)} Length = {Data.Length}; ");
            }
            logInfo.Append($"{nameof(Delete)} = {Delete}; ");

            return logInfo.ToString();
        }
    }
}
