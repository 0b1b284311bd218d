/*
 * Defines a diagnostic report that lists each automation's id, name, trigger, conditional and
 * action, read from the Automations table with no joins. A caller can pass in an existing root
 * node, which is reused as it is. Otherwise the constructor builds eight column nodes and installs
 * them as the root's children on the UI thread. The base class builds the query from the FROM and
 * join clauses given here. The static factory builds the report for the event log's root location.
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
    public class AutomationsDiagnosticsReport : AbstractReport
    {
        public AutomationsDiagnosticsReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            this.Description = GUIStrings.AutomationsDiagnosticsReportDescription;

            // A supplied root node replaces the base class's RootNode and no columns are created
            // here, so the caller's tree alone decides the columns.
            if (rootNode != null)
            {
                RootNode = rootNode;
            }
            else
            {
                // Trigger, Conditional and Action pass a data converter, so their raw stored values
                // are turned into display text before showing.
                List<ReportTreeNode> childList = new List<ReportTreeNode>
                {
                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsId,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsName,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsTrigger,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true, 
                                       null, 
                                       true, 
                                       null, 
                                       null, 
                                       new LogActionsReportDataConverter()),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsTriggerId,
                                       true,
                                       1.0F,
                                       new ReportIntFilter(),
                                       true),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsConditionalString,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true,
                                       null, 
                                       true, 
                                       null, 
                                       null,
                                       new AutomationConditionalReportDataConverter()),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsConditionalInfo,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsActionString,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true, 
                                       null, 
                                       true, 
                                       null, 
                                       null, 
                                       new AutomationActionReportDataConverter()),

                    new ReportTreeNode(RootNode,
                                       ReportHeadersEnum.AutomationsActionInfo,
                                       true,
                                       1.0F,
                                       new ReportStringFilter(),
                                       true)
                };

                // The whole list is built first and handed to RootNode.Children in one assignment
                // inside the UI-thread helper, so the observable collection is replaced once
                // rather than filled item by item; as the helper's name says, an exception raised
                // there comes back on this calling thread.
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                                () => RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList));
            }
        }

        /// <summary>
        /// The static factory below passes this same enum value, so the two must stay in step.
        /// </summary>
        public override ReportTypes ReportType => ReportTypes.AutomationsDiagnostics;

        /// <summary>
        /// The alias auto is what column expressions and filters for this report must use when they
        /// refer to Automations columns.
        /// </summary>
        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            return "Automations AS auto";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // An empty join clause means every row and column comes from the Automations table
            // alone.
            return string.Empty;
        }

        public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString)
        {
            // Delegates to the base factory with this report's type and the event log root
            // location id, and discards the factory's out value.
            return CreateDiagnosticReport(ReportTypes.AutomationsDiagnostics, dbConnectionString, EventLog.ROOT_LOCATION_ID, out var _);
        }
    }
}
