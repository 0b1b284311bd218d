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
    /// A tool owned by an employee rather than by the company.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPersonalTool : ILoggable, I_IdObject
    {
        [DataMember] public string Description { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string OwnerDisplayName { get; set; }
        [DataMember] public int OwnerId { get; set; }
        [DataMember] public string PartNumber { get; set; }
        [DataMember] public ulong StatusFlags { get; set; }

        /// <summary>
        /// The statuses whose bits are set in StatusFlags (bit n is the ToolStatuses value n).
        /// </summary>
        public IEnumerable<ToolStatuses> Statuses =>
            Enum.GetValues(typeof(ToolStatuses)).Cast<ToolStatuses>()
                .Where(s => (int)s >= 0 && (int)s < 64 && (StatusFlags & (1UL << (int)s)) != 0);

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(Notes)} = {Notes}; ");
            sb.Append($"{nameof(OwnerDisplayName)} = {OwnerDisplayName}; ");
            sb.Append($"{nameof(OwnerId)} = {OwnerId}; ");
            sb.Append($"{nameof(PartNumber)} = {PartNumber}; ");
            sb.Append($"{nameof(StatusFlags)} = {StatusFlags}; ");
            return sb.ToString();
        }
    }
}
