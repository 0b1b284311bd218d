/*
 * Keys for service-wide parameters, such as SMTP mail settings, user-defined field titles,
 * authentication, device lockout, display formatting and scanner setup.
 */
namespace ToolControlSystem.Enums
{
  public enum ParameterNamesService
  {
    SmtpHost,
    SmtpFromAddress,
    SmtpFromName,
    SmtpUsername,
    SmtpPassword,
    UserDefinedFieldTitleTool01,
    UserDefinedFieldTitleTool02,
    AuthenticationMode,
    MaintenanceDateLockout,
    DeviceBanner,
    SystemFileUpdateDate,
    DeviceServiceAccess,
    CardScannerConfig,
    DeviceServiceLockoutEnabled,
    DeviceServiceLockoutAttempts,
    DeviceServiceLockoutDuration,
    DeviceBatteryControlShutdownDelaySeconds,
    IssuedToolsPastDueTimeLength,
    WebServiceCalibrationMapId,
    WebServiceInspectionMapId,
    WebServiceVerificationMapId,
    /// <summary>
    /// Members before this one run from 0 to 20; the explicit 22 leaves 21 unassigned, and later
    /// members continue from 23 to 26.
    /// </summary>
    TrackingBagsAutoCreate = 22,
    ToolDisplayFormattingPrimary,
    ToolDisplayFormattingDetails,
    BadgeScannerCustomFormatting,
    ServiceVerificationSyncTransactionIdServiceLast,
  }
}
