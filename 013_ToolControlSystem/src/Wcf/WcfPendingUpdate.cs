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
    /// A change a device still has to receive or report, one row of the PendingUpdates table.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPendingUpdate : ILoggable
    {
        [ExcludeFromUpdateTest]
        [DataMember] public int ID { get; set; }
        [DataMember] public int LocationId { get; set; }
        [DataMember] public int SecondaryId { get; set; }
        [DataMember] public DateTime TimeUpdated { get; set; }
        [DataMember] public int ToolId { get; set; }
        [DataMember] public int UpdateId { get; set; }
        [DataMember] public PendingUpdateTypes UpdateType { get; set; }

        public WcfPendingUpdate()
        {
        }

        public WcfPendingUpdate(PendingUpdateTypes updateType, int updateId, DateTime timeUpdated)
        {
            UpdateType = updateType;
            UpdateId = updateId;
            TimeUpdated = timeUpdated;
        }

        /// <summary>
        /// A tool event for the device at locationId.
        /// </summary>
        public WcfPendingUpdate(PendingUpdateTypes updateType, int toolId, int locationId, DateTime timeUpdated)
            : this(updateType, toolId, timeUpdated)
        {
            ToolId = toolId;
            LocationId = locationId;
        }

        public WcfPendingUpdate(PendingUpdateTypes updateType, int updateId, int secondaryId, DateTime timeUpdated, int locationId)
            : this(updateType, updateId, timeUpdated)
        {
            SecondaryId = secondaryId;
            LocationId = locationId;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(SecondaryId)} = {SecondaryId}; ");
            sb.Append($"{nameof(TimeUpdated)} = {TimeUpdated}; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            sb.Append($"{nameof(UpdateId)} = {UpdateId}; ");
            sb.Append($"{nameof(UpdateType)} = {UpdateType}; ");
            return sb.ToString();
        }
    }
}
