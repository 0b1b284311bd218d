/*
 * Bundles the basic connection, database and service details plus an authentication mode into one
 * data-contract object, and flattens them into one log line by delegating to each part's own
 * LogInfo.
 */
using System.Runtime.Serialization;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfAdminConnectionInfo
    {
        #region Construction
        public WcfAdminConnectionInfo(WcfBasicConnectionInfo connectionInfo, WcfDbConnectionInfo dbInfo, WcfServiceInfo serviceInfo)
        {
            ConnectionInfo = connectionInfo;
            DbInfo = dbInfo;
            ServiceInfo = serviceInfo;
        }
        #endregion

        #region Properties
        [DataMember]
        public WcfBasicConnectionInfo ConnectionInfo { get; set; }
        [DataMember]
        public WcfDbConnectionInfo DbInfo { get; set; }
        [DataMember]
        public WcfServiceInfo ServiceInfo { get; set; }
        [DataMember]
        public AuthenticationMode AuthenticationType { get; set; }
        #endregion

        #region Functions
        public string LogInfo()
        {
            // A null part is replaced by fixed placeholder text, so the string is still built when
            // the constructor got nulls; AuthenticationType is not set by the constructor and logs
            // its default value until assigned.
            return $"{ConnectionInfo?.LogInfo() ?? "ConnectionInfo null"} {DbInfo?.LogInfo() ?? "DbInfo null"}; " +
                   $"{ServiceInfo?.LogInfo() ?? "ServiceInfo null"}; {nameof(AuthenticationType)}: {AuthenticationType} ";
        }
        #endregion
    }
}
