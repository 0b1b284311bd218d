/*
 * Dashboard bar-chart widget that, on each refresh, takes the top employees by issued tools from
 * the temporary issued-tool data and raises a change notice for ChartList; it holds nothing to
 * release, so Dispose does nothing.
 */
#region using

using Common;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;
using System.Data.Common;

#endregion

namespace ToolControlGUI.Dashboard
{
    public class EmployeesWithIssuedToolsVM : AbstractDashboardWidget
    {
        public EmployeesWithIssuedToolsVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
            TitleText = GUIStrings.TopEmployeesIssuedTools;
        }

        public override void Dispose()
        {
        }

        public List<BarChartEntry> ChartList { get; private set; }
        public string TitleText { get; }

        public override void Refresh(DbConnection dbConnection, Database.Update.IssuedToolTempDb issuedToolTemp)
        {
            // Passes 30 as the entry count, twice the device and work-location charts;
            // dbConnection is not used.
            ChartList = issuedToolTemp.GetTopEmployeesWithIssuedTools(30);
            OnPropertyChanged(nameof(ChartList));
        }
    }
}
