/*
 * Serializable data contract pairing a location update with the device's local location and parent
 * ids, plus two flags that mark tag and customer-id conflicts.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class WcfDeviceLocationSyncInfo
    {
        [DataMember] public WcfLocationUpdate LocationUpdate { get; set; }
        [DataMember] public int LocalLocationId { get; set; }
        [DataMember] public int LocalParentId { get; set; }
        [DataMember] public bool TagConflict { get; set; }
        [DataMember] public bool CustomerIdConflict { get; set; }
        
        public string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();

            // Each part is written with AppendLine, so every piece of output sits on its own line.
            // A null LocationUpdate leaves the value after "=" empty.
            retInfo.AppendLine($"{nameof(LocationUpdate)} (LocalID {LocalLocationId})(LocalParentID {LocalParentId})  = {LocationUpdate?.LogInfo()}; ");
            // The conflict banners appear only when their flag is true, which makes conflicting
            // entries stand out in the log.
            if (TagConflict)
            {
                retInfo.AppendLine("!!! TAG CONFLICT !!!");
            }
            if (CustomerIdConflict)
            {
                retInfo.AppendLine("!!! CUSTOMERID CONFLICT !!!");
            }
            return retInfo.ToString();
        }
    }
}
