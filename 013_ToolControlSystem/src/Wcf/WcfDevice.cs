/*
 * Serializable data contract describing one device: its serial number, software and OS versions,
 * last connection time, inventory location, optional tool id, detection tolerance and hardware or
 * PC description strings. LogInfo flattens these values into a single semicolon-separated text
 * line.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDevice : ILoggable
    {
        [DataMember] [ExcludeFromUpdateTest] public string SerialNumber { get; set; }
        [DataMember] public string SoftwareVersion { get; set; }
        [DataMember] [IsDbNullable] public DateTime? LastConnect { get; set; }
        [DataMember] [ExcludeFromUpdateTest] public int InventoryLocationId { get; set; }
        [DataMember] [ExcludeFromUpdateTest] public int? ToolId { get; set; }
        [DataMember] public int DetectionTolerance { get; set; }
        [DataMember] public string PcInfo { get; set; }
        [DataMember] public string OsVersion { get; set; }
        [DataMember] public string HwInfo { get; set; }
        
        /// <summary>
        /// Builds a single line of "name = value; " pairs. The six core fields are always written,
        /// and a null LastConnect or ToolId prints as an empty value. The three descriptive strings
        /// are written only when they are neither null nor empty.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();
            retInfo.Append("SerialNumber = " + SerialNumber + "; ");
            retInfo.Append("SoftwareVersion = " + SoftwareVersion + "; ");
            retInfo.Append($"{nameof(LastConnect)} = {LastConnect}; ");
            retInfo.Append($"{nameof(InventoryLocationId)} = {InventoryLocationId}; ");
            retInfo.Append($"{nameof(ToolId)} = {ToolId}; ");
            retInfo.Append($"{nameof(DetectionTolerance)} = {DetectionTolerance}; ");
            if (!string.IsNullOrEmpty(PcInfo))
            {
                retInfo.Append("PcInfo = " + PcInfo + "; ");
            }
            if (!string.IsNullOrEmpty(OsVersion))
            {
                retInfo.Append("OsVersion = " + OsVersion + "; ");
            }
            if (!string.IsNullOrEmpty(HwInfo))
            {
                retInfo.Append("HwInfo = " + HwInfo + "; ");
            }
            
            return retInfo.ToString();
        }
    }
}
