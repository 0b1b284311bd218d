/*
 * Defines a diagnostic report over DefaultTools. Each row gives a default tool's id, part number,
 * description, issue behavior, default master id and count of tool instances, plus the columns of
 * its linked master tool. The constructor builds these columns unless a root node is supplied,
 * then assigns them to the root on the UI thread. The join clause adds a subquery that counts
 * instances for each default tool, and the master tool tables that the MasterToolNode columns draw
 * on. The static factory creates the report for the event log's root location.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database;
using ToolControlSystem.EventLog;

namespace ToolControlReports.Reports
{
    public class DefaultToolsDiagnosticReport : AbstractReport
    {
        public DefaultToolsDiagnosticReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            this.Description = GUIStrings.DefaultToolsDiagnosticsReportDescription;

            if (rootNode != null)
            {
                this.RootNode = rootNode;
            }
            else
            {
                // The issue behavior column pairs a list filter with a converter that turns the
                // stored value into display text. The tool count column reads the ToolCount value
                // produced by the count subquery in the joins. The master tool node is added last,
                // after the plain columns.
                List<ReportTreeNode> childList = new List<ReportTreeNode>
                {
                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolId,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolPartNumber,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true),

                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolDescription,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true),

                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolIssueBehavior,
                                       true,
                                       1.0F,
                                       new ReportListFilter(ReportHeadersEnum.DefaultToolIssueBehavior, request, enableUiFeatures),
                                       true,
                                       null,
                                       true,
                                       null,
                                       null,
                                       new IssueBehaviorReportDataConverter()),

                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolMasterIdDefault,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new ReportTreeNode(this.RootNode,
                                       ReportHeadersEnum.DefaultToolToolCount,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new MasterToolNode(this.RootNode, true, request, null, enableUiFeatures)
                };

                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList));
            }
        }

        public override ReportTypes ReportType => ReportTypes.DefaultToolsDiagnostics;

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            return "DefaultTools AS dt";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // The subquery groups Tools by DefaultToolID, giving one row per referenced default
            // tool; for example, three tools with DefaultToolID 7 give the row (7, 3). Because it
            // is a LEFT JOIN, default tools with no instances still appear, with a NULL ToolCount
            // rather than 0. All the master tool joins are LEFT as well, so a default tool with no
            // MasterIdDefault, or with missing units, custom text or verifications, still yields a
            // row. Return and issue verifications are joined twice under the separate aliases vr
            // and vi.
            return @" 
                -- Tool Instance Count
                LEFT JOIN
                (
                    SELECT
                        dt_t.DefaultToolID,
                        COUNT(dt_t.ID) as ToolCount
                    FROM Tools as dt_t
                    GROUP BY dt_t.DefaultToolID
                ) as dt_qty ON dt_qty.DefaultToolID = dt.ID

                -- MasterToolNode
                LEFT JOIN MasterTools AS mt ON mt.ID = dt.MasterIdDefault
                LEFT JOIN Tags as mastertag ON mastertag.MasterToolID = dt.MasterIdDefault
                LEFT JOIN Units AS u ON u.ID = mt.IssueUnit
                LEFT JOIN CustomText AS ct ON ct.ID = u.CustomTextID
                LEFT JOIN Verifications AS vr ON vr.ID = mt.ReturnVerify
                LEFT JOIN Verifications AS vi ON vi.ID = mt.IssueVerify
            ";
        }

        public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString)
        {
            // Delegates to the base factory with this report's type and the root location id,
            // discarding the out value.
            return CreateDiagnosticReport(ReportTypes.DefaultToolsDiagnostics, dbConnectionString, EventLog.ROOT_LOCATION_ID, out var _);
        }
    }
}
