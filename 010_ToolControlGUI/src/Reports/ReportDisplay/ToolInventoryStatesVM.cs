/*
 * Tool inventory report tab. Its only filter node is the device under the device location node of
 * the report tree.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class ToolInventoryStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        public ToolInventoryStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolInventory)
        {
        }

        public ToolInventoryStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport)
        {
        }

        /// <summary>
        /// First throws if either header is missing from the report tree.
        /// </summary>
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            var columnStatesNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.DeviceLocationObject);
            var filterColumnNode = columnStatesNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.Device);

            return new List<ReportTreeNode> {filterColumnNode};
        }
    }

}
