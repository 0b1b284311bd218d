/*
 * Lists work locations on the dashboard with their status counts, plugging work-location queries
 * into the shared status-list widget base. The base gets the WIDGET_WORK_LOCATION_STATUS_LIST
 * error location and a flag that is true on non-device GUIs. Status rows come from the temp
 * issued-tool data for the current location, alerts from the status data in the selected language,
 * and issued tools from the row held in SelectedStatusItem.
 */
#region using

using Common;
using Database.DisplayClasses;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;

#endregion

namespace ToolControlGUI.Dashboard
{
    public class WorkLocationStatusListVM : AbstractStatusListWidgetVM
    {
        public WorkLocationStatusListVM(IDisplayManagerInfo info, int? currentLocationIdOverride) 
            : base(info, currentLocationIdOverride, ConditionLocations.WIDGET_WORK_LOCATION_STATUS_LIST, !info.GuiType.IsDevice())
        {
            // Device GUIs show a two-line title with the issued-tools heading first.
            if (info.GuiType.IsDevice())
            {
                TitleText = $"{GUIStrings.IssuedTools}\n{GUIStrings.WorkLocationsStatusTitle}";
            }
            else
            {
                TitleText = $"{GUIStrings.WorkLocationsStatusTitle}";
            }
        }
        public override bool ShowIssuedFromDeviceCount { get; } = true;
        public override string AlertIndicatorToolTip { get; } = GUIStrings.NumberOfWorkLocationsWithAlerts;
        public override string IssuedIndicatorToolTip { get; } = GUIStrings.NumberOfWorkLocationsWithIssuedTools;
        /// <summary>
        /// A row counts as all good only when all three counts are zero; for example 0 alerts, 0
        /// issued from devices and 1 managed out of box is not all good.
        /// </summary>
        protected override bool IsItemAllGood(DashboardStatusDisplay statusDisplay)
        {
            return statusDisplay.AlertCount == 0 &&
                statusDisplay.IssuedFromDevicesCount == 0 &&
                statusDisplay.ManagedOutOfBoxCount == 0;
        }
        public override string TitleText { get; }

        protected override List<DashboardStatusDisplay> GetStatusList(Database.Update.IssuedToolTempDb issuedToolTemp)
        {
            return issuedToolTemp.GetWorkLocationStatusList(this.CurrentLocationId);
        }

        protected override List<AlertDisplay> GetAlertDisplayList(Database.Update.ToolStatusDb statusDb)
        {
            return statusDb.GetStatusAlertDisplayListForWorkLocations(this.CurrentLocationId, mInfo.SelectedLanguage);
        }

        protected override List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(Database.Update.IssuedToolDb issuedToolDb)
        {
            // Requires a selected row; its ObjectId is passed as the work location to query.
            return issuedToolDb.GetDashboardIssuedToolsForWorkLocation(SelectedStatusItem.ObjectId);
        }
    }
}
