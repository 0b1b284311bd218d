/*
 * Serializable data contract used when a device joins the service: connection details, the joining
 * employee, location, tool and serial number, a backup flag and a device token. LogInfo writes
 * every member except DeviceToken.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    // ReSharper disable once InconsistentNaming
    public class WcfDeviceJoinServiceInfo
    {
        [DataMember] public WcfBasicConnectionInfo ConnectionInfo { get; set; }
        [DataMember] public int JoiningEmployeeId { get; set; }
        [DataMember] public int JoiningLocationId { get; set; }
        [DataMember] public int JoiningToolId { get; set; }
        [DataMember] public string JoiningSerialNumber { get; set; }
        [DataMember] public bool BackupIsAvailable { get; set; }
        [DataMember] public string DeviceToken { get; set; }

        public string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();

            // A null ConnectionInfo yields an empty value ("ConnectionInfo = ; "). The next line
            // starts with a newline so the joining fields appear on their own line.
            retInfo.Append($"{nameof(ConnectionInfo)} = " + ConnectionInfo?.LogInfo() + "; ");

            retInfo.Append($"\n{nameof(JoiningEmployeeId)} = {JoiningEmployeeId}; ");
            retInfo.Append($"{nameof(JoiningLocationId)} = {JoiningLocationId}; ");
            retInfo.Append($"{nameof(JoiningToolId)} = {JoiningToolId}; ");
            retInfo.Append($"{nameof(JoiningSerialNumber)} = {JoiningSerialNumber}; ");
            retInfo.Append($"{nameof(BackupIsAvailable)} = {BackupIsAvailable}; ");

            return retInfo.ToString();
        }

    }
}
