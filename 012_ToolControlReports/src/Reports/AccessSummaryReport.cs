/*
 * Defines the access summary report, which counts device-unlock events per source location and
 * employee within the current location's subtree and lists them, highest count first, with
 * employee, location and device columns. The constructor either adopts a supplied node tree or
 * builds a default one whose event time filter covers the last 7 days. GetQueryFromClause applies
 * the event time filter inside its grouped subquery, and BuildWhereList drops that header so the
 * outer WHERE does not filter on it again.
 */
using Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class AccessSummaryReport : AbstractReport
    {
        public override ReportTypes ReportType { get; } = ReportTypes.AccessSummary;

        /// <summary>
        /// With a supplied tree, the default layout is skipped entirely; ReportFactory passes null
        /// only to build the default tree or its comparison template.
        /// </summary>
        public AccessSummaryReport(WcfReportRequestData request,
                                   ReportTreeNode rootNode,
                                   bool enableUiFeatures)
            : base(request)
        {
            Description = GUIStrings.AccessSummaryDescription;

            if (rootNode != null)
            {
                RootNode = rootNode;
                return;
            }

            // The access date filter is set to the last 7 days.
            var daysFilter = new ReportDateTimeFilter(false, false)
            { ReportInterval = (int)ReportIntervalOptions.InTheLastXDays, Days = 7.ToString() };

            // The default columns, in order, are event time with the 7-day filter, device
            // location, employee, and access count with an integer filter.
            var childList = new List<ReportTreeNode>
                {
                    new ReportTreeNode(
                        RootNode,
                        ReportHeadersEnum.EventTime,
                        true,
                        1.6f,
                        daysFilter,
                        false,
                        null,
                        false,
                        null,
                        true,
                        null,
                        false,
                        true,
                        false),
                    new DeviceLocationNode(RootNode, true, null, request, enableUiFeatures),
                    new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures),
                    new ReportTreeNode(
                        RootNode,
                        ReportHeadersEnum.Accesses,
                        true,
                        1.5f,
                        new ReportIntFilter(),
                        true,
                        null,
                        true,
                        null,
                        null,
                        null,
                        false,
                        false,
                        false)
                };

            // Children are replaced through BaseThreadHelper's UI-thread launcher rather than
            // assigned directly.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
                RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList));
        }

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            // First throws if the tree has no EventTime node, so stored layouts must keep
            // that column.
            var ctlNode = RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.EventTime);

            // The filter SQL comes straight from the node. A null or empty result leaves the
            // subquery unfiltered by time.
            var additionalWhereStr = ctlNode.GetSqlFilterStringDirectly(ColumnStrings) ?? string.Empty;
            if (!string.IsNullOrEmpty(additionalWhereStr))
                additionalWhereStr = $"AND {additionalWhereStr}";

            // The current location is bound as a parameter rather than written into the SQL text.
            var fromParam = "@from_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(fromParam, SqlDbType.Int, mRequest.CurrentLocationId));

            // An EventLog row counts when any of its six location columns is a descendant of the
            // current location in LocationsClosure and its action is DeviceUnlocked. Example:
            // three unlocks by employee 12 at source location 5 give one row (5, 12, 3). Invariant
            // formatting keeps the action id digits independent of culture.
            return FormattableString.Invariant($@"
            (SELECT
                el.LocationSourceID,
                el.EmployeeID,
                COUNT(*) AS cnt
            FROM EventLog AS el
            WHERE
                EXISTS
                  (
                  SELECT 1 FROM LocationsClosure tree
                  WHERE
                    tree.Ancestor = {fromParam} AND
                    (
                    tree.Descendant = el.ParentAffEmpID OR
	                tree.Descendant = el.ParentSourceID OR
	                tree.Descendant = el.ParentDestID OR
                    tree.Descendant = el.ParentGroupID OR 
                    tree.Descendant = el.LocationDestID OR 
                    tree.Descendant = el.LocationSourceID
                    )
                  )
            AND (el.ActionId = {(int)LogActions.DeviceUnlocked}) {additionalWhereStr}
            GROUP BY el.LocationSourceID, el.EmployeeID) access");
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // The inner joins drop groups whose employee, source location or device row is
            // missing. The contact joins are left joins, so devices without contacts still appear.
            return $@" 
            INNER JOIN Employees AS e ON access.EmployeeID = e.ID
            INNER JOIN Locations AS stl ON access.LocationSourceID = stl.ID
            INNER JOIN Devices AS d ON stl.ID = d.InventoryLocationID
            LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
            LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
            {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // EventTime is already filtered inside the subquery, and the outer query sees only
            // grouped rows, so that header is removed before the base class builds the WHERE list.
            var strippedOutDateTime = headers.Where(x => x.Name != ReportHeadersEnum.EventTime).ToList();
            return base.BuildWhereList(strippedOutDateTime, parameters);
        }
        protected override IEnumerable<string> BuildOrderByList()
        {
            // Groups with the most unlock events come first.
            return new List<string> { "access.cnt DESC" };
        }
    }

}
