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
    /// The service-wide parameters, as edited together in the admin client.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WcfServiceParameters : ILoggable
    {
        [DataMember] public bool AllValid { get; set; }
        [DataMember] public AuthenticationParameters AuthenticationParams { get; set; }
        [DataMember] public WcfBadgeScannerFormat BadgeScannerFormat { get; set; }
        [DataMember] public CardScannerConfig CardScannerConfig { get; set; }
        [DataMember] public string DeviceBanner { get; set; }
        [DataMember] public int? DeviceBannerFontSize { get; set; }
        [DataMember] public int? DeviceBatteryControlShutdownDelaySeconds { get; set; }
        [DataMember] public DeviceServiceLockoutParameters DeviceServiceParams { get; set; }
        [DataMember] public int? IssuedToolsPastDueTimeLength { get; set; }
        [DataMember] public bool? MaintenanceDateLockout { get; set; }
        [DataMember] public SmtpParameters SmtpParams { get; set; }
        [DataMember] public DateTime? SystemFileUpdateDate { get; set; }
        [DataMember] public string ToolDisplayFormattingDetails { get; set; }
        [DataMember] public string ToolDisplayFormattingPrimary { get; set; }
        [DataMember] public bool? TrackingBagsAutoCreate { get; set; }
        [DataMember] public string UserDefinedFieldTitleTool01 { get; set; }
        [DataMember] public string UserDefinedFieldTitleTool02 { get; set; }
        [DataMember] public int? WebServiceCalibrationMapId { get; set; }
        [DataMember] public int? WebServiceInspectionMapId { get; set; }
        [DataMember] public int? WebServiceVerificationMapId { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(AllValid)} = {AllValid}; ");
            sb.Append($"{nameof(AuthenticationParams)} = {AuthenticationParams?.LogInfo()}; ");
            sb.Append($"{nameof(BadgeScannerFormat)} = {BadgeScannerFormat?.LogInfo()}; ");
            sb.Append($"{nameof(CardScannerConfig)} = {CardScannerConfig}; ");
            sb.Append($"{nameof(DeviceBanner)} = {DeviceBanner}; ");
            sb.Append($"{nameof(DeviceBannerFontSize)} = {DeviceBannerFontSize}; ");
            sb.Append($"{nameof(DeviceBatteryControlShutdownDelaySeconds)} = {DeviceBatteryControlShutdownDelaySeconds}; ");
            sb.Append($"{nameof(DeviceServiceParams)} = {DeviceServiceParams?.LogInfo()}; ");
            sb.Append($"{nameof(IssuedToolsPastDueTimeLength)} = {IssuedToolsPastDueTimeLength}; ");
            sb.Append($"{nameof(MaintenanceDateLockout)} = {MaintenanceDateLockout}; ");
            sb.Append($"{nameof(SmtpParams)} = {SmtpParams?.LogInfo()}; ");
            sb.Append($"{nameof(SystemFileUpdateDate)} = {SystemFileUpdateDate}; ");
            sb.Append($"{nameof(ToolDisplayFormattingDetails)} = {ToolDisplayFormattingDetails}; ");
            sb.Append($"{nameof(ToolDisplayFormattingPrimary)} = {ToolDisplayFormattingPrimary}; ");
            sb.Append($"{nameof(TrackingBagsAutoCreate)} = {TrackingBagsAutoCreate}; ");
            sb.Append($"{nameof(UserDefinedFieldTitleTool01)} = {UserDefinedFieldTitleTool01}; ");
            sb.Append($"{nameof(UserDefinedFieldTitleTool02)} = {UserDefinedFieldTitleTool02}; ");
            sb.Append($"{nameof(WebServiceCalibrationMapId)} = {WebServiceCalibrationMapId}; ");
            sb.Append($"{nameof(WebServiceInspectionMapId)} = {WebServiceInspectionMapId}; ");
            sb.Append($"{nameof(WebServiceVerificationMapId)} = {WebServiceVerificationMapId}; ");
            return sb.ToString();
        }
    }
}
