/*
 * Dashboard bar-chart widget that, on each refresh, takes the top devices by issued tools from the
 * temporary issued-tool data and raises a change notice for ChartList; it holds nothing to
 * release, so Dispose does nothing.
 */
#region using

using Common;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;
using System.Data.Common;

#endregion

namespace ToolControlGUI.Dashboard
{
    public class DevicesWithIssuedToolsVM : AbstractDashboardWidget
    {
        public DevicesWithIssuedToolsVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
            TitleText = GUIStrings.TopDevicesIssuedTools;
        }

        public override void Dispose()
        {
        }

        public List<BarChartEntry> ChartList { get; private set; }
        public string TitleText { get; }

        public override void Refresh(DbConnection dbConnection, Database.Update.IssuedToolTempDb issuedToolTemp)
        {
            // Passes 15 as the entry count; the dbConnection argument is not used.
            ChartList = issuedToolTemp.GetTopDevicesWithIssuedTools(15);
            OnPropertyChanged(nameof(ChartList));
        }
    }
}
