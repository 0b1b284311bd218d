/*
 * Tool maintenance report tab. It exposes maintenance-type and due-date filter nodes, and the
 * due-date node gets a date filter on every load.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class MaintenanceStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        public MaintenanceStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolMaintenance)
        {
        }

        public MaintenanceStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport)
        {
        }

        #region Filter Nodes

        /// <summary>
        /// Both nodes sit under the maintenance object node. Because filter nodes are reloaded on
        /// each rebuild, the due-date filter is replaced and deselected each time.
        /// </summary>
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            var columnStatesNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.MaintenanceObject);

            var prefixNode = columnStatesNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.MaintenanceType);
            var maintenanceNode = columnStatesNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.DueDate);

            var dateSelectionFilter = new ReportDateTimeFilter(false, false) {ReportInterval = 0};
            maintenanceNode.FilterInfo = dateSelectionFilter;
            maintenanceNode.FilterSelected = false;  // This sets the default to 'All...'.

            return new List<ReportTreeNode> {prefixNode, maintenanceNode};
        }

        #endregion

    }
}
