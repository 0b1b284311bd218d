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
    /// A part number a device found that has no master tool yet.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfNewToolMasterInfo : ILoggable
    {
        [DataMember] public string Description { get; set; }
        [DataMember] public IssueBehavior IssueBehavior { get; set; }
        [DataMember] public string PartNumber { get; set; }
        [DataMember] public int? UnitsId { get; set; }
        [ExcludeFromUpdateTest]
        [DataMember] public int Id { get; set; }
        [DataMember] public int HomeDepartmentId { get; set; }

        public WcfNewToolMasterInfo()
        {
        }

        public WcfNewToolMasterInfo(int id, string partNumber, string description, int homeDepartmentId, IssueBehavior issueBehavior, int? unitsId)
        {
            Id = id;
            PartNumber = partNumber;
            Description = description;
            HomeDepartmentId = homeDepartmentId;
            IssueBehavior = issueBehavior;
            UnitsId = unitsId;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Description)} = {Description}; ");
            sb.Append($"{nameof(IssueBehavior)} = {IssueBehavior}; ");
            sb.Append($"{nameof(PartNumber)} = {PartNumber}; ");
            sb.Append($"{nameof(UnitsId)} = {UnitsId}; ");
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append($"{nameof(HomeDepartmentId)} = {HomeDepartmentId}; ");
            return sb.ToString();
        }
    }
}
