/*
 * Keys for parameters stored per device, such as lock state, service connection paths, hardware
 * and RFID setup, printers and resume tokens.
 */
namespace ToolControlSystem.Enums
{
  /// <summary>
  /// Members take implicit values from 0 in declaration order, so inserting or reordering a member
  /// renumbers every key after it.
  /// </summary>
  public enum ParameterNamesDevice
  {
    DeviceIsLocked,
    ProperShutdown,
    ServiceConnection,
    HttpsServicePathOverride,
    HttpsStreamingPathOverride,
    LockDelayCount,
    RechargeableHardwareConfig,
    SerialNumber,
    UnlockDelayCount,
    FileSyncTimeStamp,
    HardwareConfig,
    RfidDiagnosticTag,
    ServiceLockOutFailedAttempts,
    LastEmployeeAccessName,
    ResumeJoinServiceToken,
    ResumeJoinServiceToken2,
    PrinterLabel,
    PrinterReceipt,
    RfidReadTimeMilliSecs,
    SecondaryBadgeReaderDeviceID,
    RfidReaderConfig,
    InitialServiceConnectionCompleted,
    CameraRgbLock,
    SecurityCamerasEnabled,
    DTS,
    HasLockerHub,
    MacAddresses,
    ForceWindowsPiNetworkSetup,
  }
}
