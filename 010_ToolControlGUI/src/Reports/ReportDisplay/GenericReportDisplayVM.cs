using System.Collections.Generic;
using GuiShared;
using ToolControlReports;
using ToolControlReports.Nodes;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// Extension of <see cref="AbstractReportDisplayVM"/> to handle 'generic' Report display functionality
    /// on individual error reports.
    /// </summary>
    public class GenericReportDisplayVM : AbstractReportDisplayVM
    {
        /// <summary>
        /// Constructor to setup the view model for displaying any report other than the <see cref="ErrorReport"/>.
        /// </summary>
        /// <param name="info">Common GUI information.</param>
        /// <param name="singleReport"><see cref="AbstractReport"/> containing the data to display.</param>
        public GenericReportDisplayVM(IDisplayManagerInfo info, AbstractReport singleReport) : base(info, singleReport, true)
        { }

        /// <summary>
        /// <inheritdoc cref="AbstractReportDisplayVM.GetFilterNodes"/>
        /// Echo back a blank filter node list.
        /// </summary>
        /// <returns>An empty list of filter nodes.</returns>
        protected override List<ReportTreeNode> GetFilterNodes() { return new List<ReportTreeNode>(); }
    }
}
