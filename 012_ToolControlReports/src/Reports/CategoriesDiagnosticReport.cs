/*
 * Defines a diagnostic report that lists each category's id and name directly from the Categories
 * table, with no joins and no extra where clauses. A supplied root node is reused; otherwise two
 * column nodes are created and set as the root's children on the UI thread. The static factory
 * builds the report for the event log's root location.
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
    public class CategoriesDiagnosticReport : AbstractReport
    {
        public CategoriesDiagnosticReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            this.Description = GUIStrings.CategoriesDiagnosticsReportDescription;

            if (rootNode != null)
            {
                RootNode = rootNode;
            }
            else
            {
                // Only two columns: the id takes an integer filter and the name a string filter.
                List<ReportTreeNode> childList = new List<ReportTreeNode>
                {
                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.CategoryId,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.CategoryName,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true),
                };

                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                                            () => RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList));
            }
        }

        public override ReportTypes ReportType => ReportTypes.CategoriesDiagnostics;

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            return "Categories AS cat";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // No joins, so columns can only use the cat alias.
            return string.Empty;
        }

        public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString)
        {
            // The out value from the base factory is discarded.
            return CreateDiagnosticReport(ReportTypes.CategoriesDiagnostics, dbConnectionString, EventLog.ROOT_LOCATION_ID, out var _);
        }
    }
}
