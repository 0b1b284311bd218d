using System.Collections.Generic;
using System.Linq;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// States report of the tools issued and to whom.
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
            // The employee list and the issue time are exposed as sticky filters; First throws if
            // the report lacks either header.
            var employeeNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.EmployeeObject).Children.First(x => x.ColumnHeader == ReportHeadersEnum.DisplayName);
            var issuedTimeNode = mCurrentReport.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.IssuedTime);

            return new List<ReportTreeNode> {employeeNode, issuedTimeNode};
        }
    }
}
