/*
 * Lists employees whose home location falls under the request's current location, with badge,
 * temporary badge, user name and contact columns. The constructor adopts a supplied column tree or
 * appends default columns to the root's existing children. In both cases it then relabels the
 * deactivated column's editor name. The WHERE builder hides deactivated employees unless that
 * column is among the requested headers.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports {
   public class EmployeeReport : AbstractReport{
      public override ReportTypes ReportType { get; } = ReportTypes.Employees;

      public EmployeeReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request) {
         Description = GUIStrings.EmployeeReportDescription;

         if(rootNode != null) {
            RootNode = rootNode;
         } else {
            // The default columns are appended to the existing children collection rather than
            // replacing it.
            var children = RootNode.Children;
            var childList = new List<ReportTreeNode> {
               new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures, true),
            };

            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.Badge, false, 1.5f, new ReportStringFilter(), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.BadgeTemp, false, 1.5f, new ReportStringFilter(), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.BadgeTempEndTime, false, 1.5f, new ReportDateTimeFilter(true, false), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.UserName, false, 1.0f, new ReportStringFilter(), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.Email, false, 2.0f, new ReportStringFilter(), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.CellPhone, false, 1.0f, new ReportStringFilter(), true));
            childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.EmployeeDeactivated, false, 1.0f, null, true, default(bool?), false));
            children.AddRange(childList, false);
         }
         // This runs for supplied and default trees alike. If the tree has no EmployeeDeactivated
         // column, nothing is relabelled.
         var deactivatedHeader = RootNode.Children.FirstOrDefault(c => c.ColumnHeader == ReportHeadersEnum.EmployeeDeactivated);
         deactivatedHeader?.OverrideEditorDisplayName(GUIStrings.DeletedItemsShow);
      }

      protected override string GetQueryFromClause(List<DbParameter> parameters) {
         return "Employees AS e";
      }

      protected override string GetQueryTableJoinsClause(List<DbParameter> c) {
         // Permanent and temporary badges are separate left joins, so employees without badges
         // still appear. An employee with several badges of one kind yields one row per
         // combination.
         return @"
                LEFT JOIN Badges AS bdg ON e.ID = bdg.EmployeeId AND bdg.Temporary = 0
                LEFT JOIN Badges AS bdgTmp ON e.ID = bdgTmp.EmployeeId AND bdgTmp.Temporary = 1
            ";
      }

      protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters) {
         const string currentLocationIdParameter = "@where_currentlocationid";
         parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameter, SqlDbType.Int, mRequest.CurrentLocationId));

          // The subquery selects every location listed as a descendant of the current location,
          // then matches each employee's home location against that set.
          var whereList = new List<string>{$@"
                    e.HomeLocationID IN
                    (
                        SELECT Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = {currentLocationIdParameter}
                    )"
          };

         // Deactivated employees are filtered out unless the EmployeeDeactivated header is
         // requested. For example, with only the Badge and Email headers, the condition
         // e.Deactivated = 0 is added.
         if(headers.All(h => h.Name != ReportHeadersEnum.EmployeeDeactivated)) {
            whereList.Add($"e.Deactivated = 0");
         }

         return whereList.Concat(base.BuildWhereList(headers, parameters));
      }
   }
}
