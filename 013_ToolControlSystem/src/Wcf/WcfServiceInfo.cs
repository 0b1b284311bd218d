using System.Runtime.Serialization;
using System.Text;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Settings for one service host as sent to clients; ConnectionURL and the display property
    /// carry no DataMember, so they never travel across the wire.
    /// </summary>
    [DataContract]
    public class WcfServiceInfo
    {
        #region Construction
        public WcfServiceInfo(string serviceName, string computerName, int port, int streamingPort, string fileServerPath,
                              bool disableAttachments, bool disableGZipStreaming, bool disableBinaryFormatterStreaming,
                              int dashboardRefreshDelaySeconds)
        {
            ServiceName = serviceName;
            ComputerName = computerName;
            Port = port;
            StreamingPort = streamingPort;
            FileServerPath = fileServerPath;
            DisableAttachments = disableAttachments;
            DisableGZipStreaming = disableGZipStreaming;
            DisableBinaryFormatterStreaming = disableBinaryFormatterStreaming;
            DashboardRefreshDelaySeconds = dashboardRefreshDelaySeconds;
        }
        #endregion

        #region Service connection properties.
        /// <summary>
        /// The name of the service.
        /// </summary>
        [DataMember]
        public string ServiceName { get; set; }
        /// <summary>
        /// The computer name as resolved on the local WCF service computer.  This value is also used for display purposes.
        /// </summary>
        [DataMember]
        public string ComputerName { get; set; }
        /// <summary>
        /// The port number used for communication between the administration tool software and WCF service.
        /// </summary>
        [DataMember]
        public int Port { get; set; }
        /// <summary>
        /// The port number used for communication between the shared WCF service and services.
        /// </summary>
        [DataMember]
        public int StreamingPort { get; set; }
        #endregion

        #region Service-relevant properties
        /// <summary>
        /// The file path hosted by the service.
        /// </summary>
        [DataMember]
        public string FileServerPath { get; set; }
        /// <summary>
        /// Per customer preference, the attachments may be/should be disabled.
        /// </summary>
        [DataMember]
        public bool DisableAttachments { get; set; }
        /// <summary>
        /// Flag to disable the use of BinaryFormatter over GZipStreaming.
        /// </summary>
        [DataMember]
        public bool DisableBinaryFormatterStreaming { get; set; }
        /// <summary>
        /// Flag to disable the use of GZipStreaming over BinaryFormatter.
        /// </summary>
        [DataMember]
        public bool DisableGZipStreaming { get; set; }
        /// <summary>
        /// The auto-refresh delay for the touchscreen dashboard
        /// </summary>
        [DataMember]
        public int DashboardRefreshDelaySeconds { get; set; }
        #endregion

        #region Disposition
        /// <summary>
        /// Optional field, built internally to assist
        /// with user visibility during connection.
        /// </summary>
        public string ConnectionURL { get; set; }
        /// <summary>
        /// Display field combining ConnectionURL and ComputerName when both are non-empty;
        /// otherwise ComputerName, or ConnectionURL when ComputerName is empty.
        /// </summary>
        public string ComputerNameAndConnectionURL
        {
            get
            {
                if (!string.IsNullOrEmpty(ConnectionURL) && !string.IsNullOrEmpty(ComputerName))
                {
                    return $"{ConnectionURL} ({ComputerName})";
                }
                if (!string.IsNullOrEmpty(ComputerName))
                {
                    return ComputerName;
                }
                // Reached when ComputerName is null or empty; this can still return null when
                // ConnectionURL is unset as well.
                return ConnectionURL;
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Fields are written in a fixed order as "Name: value; ". Null strings come out empty
        /// rather than throwing, because string concatenation treats null as empty.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ServiceName: " + ServiceName + "; ");
            sb.Append("ComputerName: " + ComputerName + "; ");
            sb.Append("ConnectionURL: " + ConnectionURL + "; ");
            sb.Append(string.Format("{0}: {1}; ", nameof(Port), Port));
            sb.Append(string.Format("{0}: {1}; ", nameof(StreamingPort), StreamingPort));
            sb.Append("FileServerPath: " + FileServerPath + "; ");
            sb.Append(string.Format("{0}: {1}; ", nameof(DisableAttachments), DisableAttachments));
            sb.Append(string.Format("{0}: {1}; ", nameof(DisableBinaryFormatterStreaming), DisableBinaryFormatterStreaming));
            sb.Append(string.Format("{0}: {1}; ", nameof(DisableGZipStreaming), DisableGZipStreaming));
            sb.Append(string.Format("{0}: {1}; ", nameof(DashboardRefreshDelaySeconds), DashboardRefreshDelaySeconds));
            return sb.ToString();
        }
        #endregion
    }
}
