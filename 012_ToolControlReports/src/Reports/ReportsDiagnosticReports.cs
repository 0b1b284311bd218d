/*
 * Builds a diagnostic report over the Reports table with one row per stored report. It shows the
 * ID, name, description, type, owner employee and created-on columns. The constructor builds a
 * flat list of column nodes and installs it on the UI thread. The query joins each report to its
 * owner in Employees. A static factory builds this report for a given connection at the event
 * log's root location.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlOperations;
using Database;

namespace ToolControlReports.Reports
{
    public class ReportsDiagnosticReports : AbstractReport
    {
        public override ReportTypes ReportType
        {
            get { return ReportTypes.ReportsDiagnostics; }
        }

        // define the structure of the report
        public ReportsDiagnosticReports(WcfReportRequestData request, Nodes.ReportTreeNode rootNode,
            bool enableUiFeatures) : base(request)
        {
            // set the top level description
            this.Description = GUIStrings.ReportsDiagnosticsReportDescription;

            // A supplied tree is used as is; the default column list below is skipped.
            if (rootNode != null)
            {
                this.RootNode = rootNode;
            }
            else
            {
                // Report ID
                List<Nodes.ReportTreeNode> childList = new List<Nodes.ReportTreeNode>
                {
                    new Nodes.ReportTreeNode(RootNode, ReportHeadersEnum.ReportsId, true, 1f,
                        new Nodes.ReportIntFilter(), true, null, true),

                    // Report Name
                    new Nodes.ReportTreeNode(RootNode, ReportHeadersEnum.ReportsName, true, 1f,
                        new Nodes.ReportStringFilter(), true, null, true),
                    
                    // Report Description
                    new Nodes.ReportTreeNode(RootNode, ReportHeadersEnum.ReportsDescription, true, 1f,
                        new Nodes.ReportStringFilter(), true, null, true),

                    // Report Type
                    new Nodes.ReportTreeNode(RootNode, ReportHeadersEnum.ReportsType, true, 1f,
                        new Nodes.ReportListFilter(ReportHeadersEnum.ReportsType, request, enableUiFeatures), true, null, true,
                        converter: new ReportsTypeReportDataConverter()),

                    // Report Owner
                    new Nodes.EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures),

                    // Report Created On
                    new Nodes.ReportTreeNode(RootNode, ReportHeadersEnum.ReportsData, true, 1f,
                        new Nodes.ReportStringFilter(), true, null, true),
                };

                // lauch on the UI thread as it will notify the UI through property change notifications (networked)
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                {
                    // The whole Children collection is replaced, not appended to, and the
                    // assignment runs inside the UI-thread callback.
                    this.RootNode.Children = new ObservableCollectionRange<Nodes.ReportTreeNode>(childList);
                });
            }
        }

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            // The join and any column expressions refer to the rpt alias.
            return $"Reports AS rpt";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // LEFT JOIN keeps reports whose Owner matches no employee, with the e columns null.
            return $@" 
                -- Owner Employee Node
                LEFT JOIN Employees e ON e.ID = rpt.Owner
            ";
        }

        /// <summary>
        /// Create the diagnostic report for the given database connection
        /// </summary>
        public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString)
        {
            // The request produced through the out parameter is not used by this overload.
            WcfReportRequestData request;
            // Delegates to the overload that takes a report type and a location ID, passing the
            // event log's ROOT_LOCATION_ID as the location.
            AbstractReport report = CreateDiagnosticReport(ReportTypes.ReportsDiagnostics, dbConnectionString, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID, out request);
            return report;
        }
    }
}
