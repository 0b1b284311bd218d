/*
 * Outcomes an overlay can end with, including cancellations and an inactivity timeout.
 */
namespace ToolControlSystem.Enums
{
  public enum OverlayFinishTypes
  {
    Continue,
    Accept,
    Decline,
    UserCancel,
    HardCancel,
    OverlayInactivityTimeout
  }
}
