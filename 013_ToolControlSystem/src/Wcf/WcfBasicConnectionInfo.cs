/*
 * Carries the software version and streaming port as a serializable pair and renders them as
 * "Name: value; " text for logging.
 */
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfBasicConnectionInfo
    {
        #region Construction
        public WcfBasicConnectionInfo(string softwareVersion, int streamingPort)
        {
            SoftwareVersion = softwareVersion;
            StreamingPort = streamingPort;
        }
        #endregion

        #region Properties
        [DataMember]
        public string SoftwareVersion { get; set; }
        [DataMember]
        public int StreamingPort { get; set; }
        #endregion

        #region Functions
        public string LogInfo()
        {
            // A null SoftwareVersion formats as an empty value, e.g. "SoftwareVersion: ;
            // StreamingPort: 8000; ".
            return string.Format("{0}: {1}; {2}: {3}; ",
                                 nameof(SoftwareVersion), SoftwareVersion,
                                 nameof(StreamingPort), StreamingPort);
        }
        #endregion
    }
}
