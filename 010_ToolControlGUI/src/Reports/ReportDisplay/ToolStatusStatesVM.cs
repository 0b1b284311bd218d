using System.Collections.Generic;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// States report of the statuses set on tools.
    /// </summary>
    public class ToolStatusStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        public ToolStatusStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolStatus)
        {
        }

        public ToolStatusStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport)
        {
        }

        protected override List<ReportTreeNode> GetFilterNodes()
        {
            // The status list and the date it was applied are exposed as sticky filters; First
            // throws if the report lacks either header.
            var statusNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.StatusName);
            var dateAppliedNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.DateApplied);

            return new List<ReportTreeNode> {statusNode, dateAppliedNode};
        }
    }
}
