using System.Collections.Generic;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// States report of the statuses set on tools; it has no sticky filters.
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
            return new List<ReportTreeNode>();
        }
    }
}
