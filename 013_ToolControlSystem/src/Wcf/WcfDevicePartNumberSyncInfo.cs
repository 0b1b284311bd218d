/*
 * Serializable data contract bundling the device-side and service-side default tool for a part
 * number together with a master tool update. LogInfo prints each on its own line.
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
    public class WcfDevicePartNumberSyncInfo
    {
        [DataMember] public WcfDefaultTool DeviceDefaultTool { get; set; }
        [DataMember] public WcfDefaultTool ServiceDefaultTool { get; set; }
        [DataMember] public WcfMasterToolUpdate MasterToolUpdate { get; set; }

        public string LogInfo()
        {
            var info = new StringBuilder();

            // A null component leaves its value empty, for example "DeviceDefaultTool = ; ".
            info.AppendLine("DeviceDefaultTool = " + DeviceDefaultTool?.LogInfo() + "; ");
            info.AppendLine("ServiceDefaultTool = " + ServiceDefaultTool?.LogInfo() + "; ");
            info.AppendLine("MasterToolUpdate = " + MasterToolUpdate?.LogInfo() + "; ");

            return info.ToString();
        }
    }
}
