using System;
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
  /// <summary>
  /// The flags that are available as options to have a portal image captured for.
  /// Note that StationOut is not available and should never get done, but it is stored as a bit flag to align with the old data.
  /// </summary>
  [TypeConverter(typeof(LocalizedEnumConverter))]
  [Flags]
  public enum PortalImageTriggerEvents
  {
    /// <summary>
    /// Bit values for combining, for example DoorOpen | DoorClose is 6. Bit 1 has no member, and
    /// the empty set is just 0.
    /// </summary>
    DoorOpen = 2,
    DoorClose = 4,
    RfidScanComplete = 8,
    LightSensorBlocked = 16,
    Checkin = 32,
    DoorOpened = 64,
    DoorClosed = 128,
    LoginStart = 256,
    BrokenLightBeamNoSession = 512,
    None = 1024,
  }
}
