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
    /// A session of a device, reported to the service when it ends.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfSession : ILoggable
    {
        [DataMember] public string EndTimeString { get; set; }
        [DataMember] public int LocationID { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public int SessionID { get; set; }
        /// <summary>
        /// The kinds of files kept for the session.
        /// </summary>
        [DataMember] public List<FileTypes> FilesAvailable { get; set; }

        public WcfSession()
        {
        }

        public WcfSession(int locationId, int sessionId, string serialNumber, string endTimeString)
        {
            LocationID = locationId;
            SessionID = sessionId;
            SerialNumber = serialNumber;
            EndTimeString = endTimeString;
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(EndTimeString)} = {EndTimeString}; ");
            sb.Append($"{nameof(LocationID)} = {LocationID}; ");
            sb.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            sb.Append($"{nameof(SessionID)} = {SessionID}; ");
            return sb.ToString();
        }
    }
}
