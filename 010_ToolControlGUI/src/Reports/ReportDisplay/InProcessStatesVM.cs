/*
 * Tools-in-process report tab. It works in either report-type or single-report mode and exposes
 * six filter nodes picked from the report tree.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlReports;

namespace ToolControlGUI.Reports.ReportDisplay
{
    public class InProcessStatesVM : AbstractReportDisplayVM
    {
        public InProcessStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolsInProcess)
        {
        }

        public InProcessStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport)
        {
        }

        #region Filter Nodes

        /// <summary>
        /// Picks two top-level nodes by header (status name and start time) and four nested nodes:
        /// the device under the device location, and the display names under the originator,
        /// responsible and destination employee objects. First throws if any header is absent. The
        /// list order sets the filter order.
        /// </summary>
        protected override List<ReportTreeNode> GetFilterNodes()
        {
            var toolNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipStatusName);
            var kitNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipStartTime);
            var columnStatesNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.DeviceLocationObject).Children.First(x => x.ColumnHeader == ReportHeadersEnum.Device);
            var workersNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipOriginatorEmployeeObject).Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipOriginatorDisplayName);
            var prefixNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipResponsibleEmployeeObject).Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipResponsibleDisplayName);
            var outerPrefixNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipDestEmployeeObject).Children.First(x => x.ColumnHeader == ReportHeadersEnum.TipDestEmployeeDisplayName);

            return new List<ReportTreeNode> {toolNode, kitNode, columnStatesNode, workersNode, prefixNode, outerPrefixNode};
        }
        #endregion

    }

}
