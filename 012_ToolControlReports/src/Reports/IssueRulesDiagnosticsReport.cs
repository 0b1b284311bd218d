/*
 * Lists issue rules with their category for diagnostics. The constructor adopts a supplied column
 * tree or builds default columns and assigns them as RootNode's children in one step. Only the
 * FROM and JOIN fragments are overridden, so any filtering comes from the base class.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports {
   public class IssueRulesDiagnosticsReport : AbstractReport {
      public override ReportTypes ReportType => ReportTypes.IssueRulesDiagnostics;

      public IssueRulesDiagnosticsReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request) {
         Description = GUIStrings.IssueRulesDiagnosticReportDescription;
         if(rootNode != null) {
            RootNode = rootNode;
            return;
         }
         // The rule-string column is the only default column given a data converter,
         // IssueRulesRuleReportDataConverter, which is applied to its values.
         var childList = new List<ReportTreeNode> {
            new ReportTreeNode(RootNode, ReportHeadersEnum.CategoryId, true, 1.0f, new ReportIntFilter(), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.IssueRulesName, true, 1.0f, new ReportStringFilter(), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.CategoryName, true, 1.0f, new ReportStringFilter(), true),
            new ReportTreeNode(RootNode, ReportHeadersEnum.IssueRulesRuleString, true, 1.0f, new ReportStringFilter(), true, default(bool?), true, default(bool?), default(bool?), 
               new IssueRulesRuleReportDataConverter()),
            new ReportTreeNode(RootNode, ReportHeadersEnum.IssueRulesRuleInfo, true, 1.0f, new ReportStringFilter(), true),
            
         };
         BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
            RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
         });
      }



      protected override string GetQueryFromClause(List<DbParameter> parameters) {
         return "IssueRules AS ir";
      }

      protected override string GetQueryTableJoinsClause(List<DbParameter> parameters) {
         // The inner join drops rules whose CategoryId matches no row in Categories.
         return @"
            INNER JOIN Categories AS cat ON cat.ID = ir.CategoryId
            ";
      }
      /// <summary>
      /// Delegates to the base overload with this report type and ROOT_LOCATION_ID. The request
      /// returned through the out parameter is discarded.
      /// </summary>
      public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString) {
         return CreateDiagnosticReport(ReportTypes.IssueRulesDiagnostics, dbConnectionString, EventLog.ROOT_LOCATION_ID,
            out WcfReportRequestData dummy);
      }
   }
}
