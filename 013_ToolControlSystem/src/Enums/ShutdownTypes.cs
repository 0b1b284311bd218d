/*
 * Shutdown and restart reasons, covering OS requests, updates, battery states, service
 * deactivation, recovery and hardware failure.
 */
namespace ToolControlSystem.Enums
{
  public enum ShutdownTypes
  {
    ShutdownOS,
    RestartOS,
    HardAppClose,
    SoftwareUpdate,
    BatteryLow,
    BatteryCritical,
    BatteryShutdownCancel,
    WindowsSessionEnding,
    DeactivatedFromService,
    Reinitialize,
    ErrorRecovery,
    ScheduledReboot,
    HardwareFailShutdown
  }
}
