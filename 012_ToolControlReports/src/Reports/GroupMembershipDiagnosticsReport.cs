/*
 * Lists groups with their member employees for diagnostics, joining Groups through
 * Employees_Groups to Employees. It adds no location or deactivation conditions of its own.
 * CreateDiagnosticReport builds it for the root location from a connection string.
 */
using System.Collections.Generic;
using System.Data.Common;
using Database;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports {
   public class GroupMembershipDiagnosticsReport : AbstractReport {
      public override ReportTypes ReportType { get; } = ReportTypes.GroupMembershipDiagnostics;

      public GroupMembershipDiagnosticsReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request) {
         Description = GUIStrings.GroupMembershipDiagnosticsReportDescription;
         if(rootNode != null) {
            RootNode = rootNode;
            return;
         }

         var children = RootNode.Children;
         // The deactivated state is narrowed through a list filter on its column, since this
         // report adds no WHERE conditions of its own.
         var childList = new List<ReportTreeNode> {
            new ReportTreeNode(RootNode, ReportHeadersEnum.GroupName, true, 1.0f, new ReportStringFilter(), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.GroupID, true, 1.0f, new ReportIntFilter(), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.EmployeeDeactivated, true, 1.0f, new ReportListFilter(ReportHeadersEnum.EmployeeDeactivated, request, enableUiFeatures), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.EmployeeID, true, 1.0f, new ReportIntFilter(), true),
         };
         children.AddRange(childList, false);
      }

      protected override string GetQueryFromClause(List<DbParameter> parameters) {
         return "Groups AS g";
      }

      protected override string GetQueryTableJoinsClause(List<DbParameter> c) {
         // The left joins keep groups with no members, and their employee columns come back null.
         // A group with several members yields one row per member.
         return $@"
               LEFT JOIN Employees_Groups eg ON eg.GroupId = g.ID
               LEFT JOIN Employees e ON eg.EmployeeId = e.Id
            ";
      }

      /// <summary>
      /// Delegates to the base overload with this report type and ROOT_LOCATION_ID. The request
      /// returned through the out parameter is discarded.
      /// </summary>
      public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString) {
         return CreateDiagnosticReport(ReportTypes.GroupMembershipDiagnostics, dbConnectionString, EventLog.ROOT_LOCATION_ID,
            out WcfReportRequestData dummy);
      }
   }
}
