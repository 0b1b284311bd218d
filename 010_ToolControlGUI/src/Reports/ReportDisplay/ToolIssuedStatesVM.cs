using System.Collections.Generic;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// States report of the tools issued and to whom; it has no sticky filters.
    /// </summary>
    public class ToolIssuedStatesVM : AbstractReportDisplayWithDrawerImageVM
    {
        public ToolIssuedStatesVM(IDisplayManagerInfo info) : base(info, ReportTypes.ToolsIssued)
        {
        }

        public ToolIssuedStatesVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport)
        {
        }

        protected override List<ReportTreeNode> GetFilterNodes()
        {
            return new List<ReportTreeNode>();
        }
    }
}
