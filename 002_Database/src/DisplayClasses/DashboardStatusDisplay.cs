/*
 * Holds one dashboard status row: issued, user, alert, device and managed-out-of-box counts, plus
 * a flag for managed-out status. It passes the id twice to the hot-link base, together with the
 * name and a target type that defaults to the locations tab.
 */
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace Database.DisplayClasses
{
  public class DashboardStatusDisplay : HotLinkListProviderBase
  {
    public DashboardStatusDisplay(int id, string name, int issued, int users, int alerts,
      bool deviceHasManagedOutStatus, int managedOutOfBoxCount, int deviceCount, HotLinkTargetTypes type = HotLinkTargetTypes.LocationsTab) : base(
      type, id, name, id)
    {
      IssuedCount = issued;
      AlertCount = alerts;
      IssuedUsersCount = users;
      ManagedOutOfBoxCount = managedOutOfBoxCount;
      DeviceHasManagedOutStatus = deviceHasManagedOutStatus;
      IssuedFromDevicesCount = deviceCount;
    }

    public int IssuedCount { get; }

    public int AlertCount { get; }

    public int IssuedUsersCount { get; }

    public int IssuedFromDevicesCount { get; }

    public int ManagedOutOfBoxCount { get; }

    public bool DeviceHasManagedOutStatus { get; }
  }
}
