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
    /// A pocket with its region, as exchanged when a device syncs its drawers.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfPocketSyncData : ILoggable
    {
        [DataMember] public int LocalPocketID { get; set; }
        [DataMember] public int LocalRoiID { get; set; }
        [DataMember] public int LocalToolID { get; set; }
        [DataMember] public WcfPocket Pocket { get; set; }
        [DataMember] public WcfRoi Roi { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(LocalPocketID)} = {LocalPocketID}; ");
            sb.Append($"{nameof(LocalRoiID)} = {LocalRoiID}; ");
            sb.Append($"{nameof(LocalToolID)} = {LocalToolID}; ");
            sb.Append($"{nameof(Pocket)} = {Pocket?.LogInfo()}; ");
            sb.Append($"{nameof(Roi)} = {Roi?.LogInfo()}; ");
            return sb.ToString();
        }
    }
}
