/*
 * Device flavour of the status list tile: it supplies the title and tooltips, reads device status
 * rows from the issued-tool temp database for the current location, and loads alerts in the
 * selected language. It also loads the issued tools for the device picked in the list.
 */
using Database;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Dashboard
{
  public class DeviceStatusListVM : AbstractStatusListWidgetVM
  {
    public override string TitleText { get; } = GUIStrings.DeviceStatusTitle;

    public override string AlertIndicatorToolTip { get; } = GUIStrings.NumberOfDevicesWithAlerts;

    public override string IssuedIndicatorToolTip { get; } = GUIStrings.NumberOfDevicesWithIssuedTools;

    public DeviceStatusListVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride, ConditionLocations.ToolMonitor_Dashboard_StatusList, true)
    {
    }

    protected override bool IsItemAllGood(DashboardStatusDisplay statusDisplay)
    {
      // A device counts as all good only when all four counts are zero, including tools managed
      // out of the box.
      return statusDisplay.AlertCount == 0 && statusDisplay.IssuedFromDevicesCount == 0 && statusDisplay.IssuedCount == 0 && statusDisplay.ManagedOutOfBoxCount == 0;
    }

    /// <summary>
    /// Has no initializer and is never assigned here, so it stays false.
    /// </summary>
    public override bool ShowIssuedFromDeviceCount { get; }

    protected override List<DashboardStatusDisplay> GetStatusList(IssuedToolTempDb issuedToolTemp)
    {
      return issuedToolTemp.GetDeviceStatusList(CurrentLocationId);
    }

    protected override List<AlertDisplay> GetAlertDisplayList(ToolStatusDb statusDb)
    {
      return statusDb.GetStatusAlertDisplayList(CurrentLocationId, mInfo.SelectedLanguage);
    }

    protected override List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(IssuedToolDb issuedToolDb)
    {
      // Reads SelectedStatusItem directly, so it depends on a status item being selected when
      // called.
      return issuedToolDb.GetDashboardIssuedToolsForDevice(SelectedStatusItem.ObjectId);
    }
  }

}
