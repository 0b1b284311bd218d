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
    /// The settings of the service: ports, paths, database and clean-up.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ServicePreferences : ILoggable
    {
        [DataMember] public int ApiHttpPort { get; set; }
        [DataMember] public int ApiHttpsPort { get; set; }
        [DataMember] public int AutoClearArchiveImageDays { get; set; }
        [DataMember] public int AutoClearHistoryDays { get; set; }
        [DataMember] public int DashboardRefreshDelaySeconds { get; set; }
        [DataMember] public string DatabaseName { get; set; }
        [DataMember] public string DatabasePassword_V9_0_6_X { get; set; }
        [DataMember] public string DatabaseServer { get; set; }
        [DataMember] public bool DatabaseUseWindowsAuthentication { get; set; }
        [DataMember] public string DatabaseUser { get; set; }
        [DataMember] public string FileServerPath { get; set; }
        [DataMember] public string HttpsServicePath { get; set; }
        [DataMember] public string HttpsStreamingPath { get; set; }
        [DataMember] public bool IsApiHttpEnabled { get; set; }
        [DataMember] public bool IsApiHttpsEnabled { get; set; }
        [DataMember] public bool IsAutoClearArchiveImagesEnabled { get; set; }
        [DataMember] public bool IsAutoClearHistoryEnabled { get; set; }
        [DataMember] public bool IsHttpsServiceEnabled { get; set; }
        [DataMember] public bool IsHttpsServicePathOverridden { get; set; }
        [DataMember] public bool IsHttpsStreamingPathOverridden { get; set; }
        [DataMember] public bool IsServiceModelOverriddenByConfigFiles { get; set; }
        [DataMember] public bool IsServiceThrottlingOverriden { get; set; }
        [DataMember] public bool IsTcpServiceEnabled { get; set; }
        [DataMember] public string ServiceHttpsHostName { get; set; }
        [DataMember] public int ServiceHttpsPort { get; set; }
        [DataMember] public int ServicePort { get; set; }
        [DataMember] public int ServiceStreamingPort { get; set; }
        [DataMember] public int ServiceThrottling { get; set; }

        public const int DASHBOARD_REFRESH_DELAY_SECONDS_MIN = 3;
        public const int DASHBOARD_REFRESH_DELAY_SECONDS_MAX = 600;

        /// <summary>
        /// The delay brought into DASHBOARD_REFRESH_DELAY_SECONDS_MIN..MAX.
        /// </summary>
        public static int CoerceDashboardRefreshDelaySeconds(int seconds)
        {
            return Math.Min(DASHBOARD_REFRESH_DELAY_SECONDS_MAX, Math.Max(DASHBOARD_REFRESH_DELAY_SECONDS_MIN, seconds));
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ApiHttpPort)} = {ApiHttpPort}; ");
            sb.Append($"{nameof(ApiHttpsPort)} = {ApiHttpsPort}; ");
            sb.Append($"{nameof(AutoClearArchiveImageDays)} = {AutoClearArchiveImageDays}; ");
            sb.Append($"{nameof(AutoClearHistoryDays)} = {AutoClearHistoryDays}; ");
            sb.Append($"{nameof(DashboardRefreshDelaySeconds)} = {DashboardRefreshDelaySeconds}; ");
            sb.Append($"{nameof(DatabaseName)} = {DatabaseName}; ");
            sb.Append($"{nameof(DatabasePassword_V9_0_6_X)} = {DatabasePassword_V9_0_6_X}; ");
            sb.Append($"{nameof(DatabaseServer)} = {DatabaseServer}; ");
            sb.Append($"{nameof(DatabaseUseWindowsAuthentication)} = {DatabaseUseWindowsAuthentication}; ");
            sb.Append($"{nameof(DatabaseUser)} = {DatabaseUser}; ");
            sb.Append($"{nameof(FileServerPath)} = {FileServerPath}; ");
            sb.Append($"{nameof(HttpsServicePath)} = {HttpsServicePath}; ");
            sb.Append($"{nameof(HttpsStreamingPath)} = {HttpsStreamingPath}; ");
            sb.Append($"{nameof(IsApiHttpEnabled)} = {IsApiHttpEnabled}; ");
            sb.Append($"{nameof(IsApiHttpsEnabled)} = {IsApiHttpsEnabled}; ");
            sb.Append($"{nameof(IsAutoClearArchiveImagesEnabled)} = {IsAutoClearArchiveImagesEnabled}; ");
            sb.Append($"{nameof(IsAutoClearHistoryEnabled)} = {IsAutoClearHistoryEnabled}; ");
            sb.Append($"{nameof(IsHttpsServiceEnabled)} = {IsHttpsServiceEnabled}; ");
            sb.Append($"{nameof(IsHttpsServicePathOverridden)} = {IsHttpsServicePathOverridden}; ");
            sb.Append($"{nameof(IsHttpsStreamingPathOverridden)} = {IsHttpsStreamingPathOverridden}; ");
            sb.Append($"{nameof(IsServiceModelOverriddenByConfigFiles)} = {IsServiceModelOverriddenByConfigFiles}; ");
            sb.Append($"{nameof(IsServiceThrottlingOverriden)} = {IsServiceThrottlingOverriden}; ");
            sb.Append($"{nameof(IsTcpServiceEnabled)} = {IsTcpServiceEnabled}; ");
            sb.Append($"{nameof(ServiceHttpsHostName)} = {ServiceHttpsHostName}; ");
            sb.Append($"{nameof(ServiceHttpsPort)} = {ServiceHttpsPort}; ");
            sb.Append($"{nameof(ServicePort)} = {ServicePort}; ");
            sb.Append($"{nameof(ServiceStreamingPort)} = {ServiceStreamingPort}; ");
            sb.Append($"{nameof(ServiceThrottling)} = {ServiceThrottling}; ");
            return sb.ToString();
        }
    }
}
