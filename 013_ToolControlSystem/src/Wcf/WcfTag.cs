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
    /// A tag (barcode or RFID) and the one item it belongs to.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfTag : ILoggable
    {
        [DataMember] public int? LocationId { get; set; }
        [DataMember] public int? MasterToolID { get; set; }
        [DataMember] public string Tag { get; set; }
        [DataMember] public int? ToolId { get; set; }
        [DataMember] public int? TrackingID { get; set; }

        public WcfTag()
        {
        }

        public WcfTag(string tag, int? toolId, int? locationId, int? masterToolID, int? trackingID)
        {
            Tag = tag;
            ToolId = toolId;
            LocationId = locationId;
            MasterToolID = masterToolID;
            TrackingID = trackingID;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LocationId)} = {LocationId}; ");
            sb.Append($"{nameof(MasterToolID)} = {MasterToolID}; ");
            sb.Append($"{nameof(Tag)} = {Tag}; ");
            sb.Append($"{nameof(ToolId)} = {ToolId}; ");
            sb.Append($"{nameof(TrackingID)} = {TrackingID}; ");
            return sb.ToString();
        }
    }
}
