using System.Data.Common;
using Database.DisplayClasses;
using Database.Update;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// Counters of the whole system (devices online and offline, issued and managed tools) next to
    /// the same counters for the current location.
    /// </summary>
    public class SystemStatusWidgetVM : AbstractDashboardWidget
    {
        public SystemStatusWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
        }

        /// <summary>
        /// Counters for the location the temp tables were filtered by.
        /// </summary>
        public SystemStatusDataDisplay FilteredStatus { get; private set; }

        /// <summary>
        /// Counters for the whole system.
        /// </summary>
        public SystemStatusDataDisplay TotalStatus { get; private set; }

        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            FilteredStatus = issuedToolTemp.GetFilteredSystemStatusDisplay();
            TotalStatus = issuedToolTemp.GetTotalSystemStatusDisplay();
            OnPropertyChanged(nameof(FilteredStatus));
            OnPropertyChanged(nameof(TotalStatus));
        }

        public override void Dispose()
        {
        }
    }
}
