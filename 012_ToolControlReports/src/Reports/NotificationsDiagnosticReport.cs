/*
 * Lists notifications whose source location falls under the request's current location in the
 * location closure tree. The constructor adopts a supplied column tree, or builds default columns
 * including an employee node and several list-filtered status and delivery columns, and assigns
 * them through the UI-thread helper. The join clause and the WHERE list work as a pair: the join
 * adds the closure alias "tree" and the WHERE binds its Ancestor to a current-location parameter.
 * The static factory delegates to the base diagnostic factory and discards the request it returns.
 */
using System;
using Common;
using Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using Reports;
using ToolControlSystem.Wcf;
using HeaderEnum = ToolControlSystem.Enums.ReportHeadersEnum;

namespace ToolControlReports.Reports
{
    public class NotificationsDiagnosticReport : AbstractReport
    {
        public NotificationsDiagnosticReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request)
        {
            Description = GUIStrings.NotificationsDiagnosticsReportDescription;

            // A supplied root node is used as it is, and the default columns are skipped.
            if (rootNode != null)
            {
                RootNode = rootNode;
                return;
            }

            List<ReportTreeNode> childList =
            [
                new(RootNode, HeaderEnum.NotificationsId,  true, 1.0f, new ReportIntFilter()),
                new(RootNode, HeaderEnum.SourceLocation, true, 1.0f, new ReportStringFilter()),
                new(RootNode, HeaderEnum.GroupName,   true, 1.0f, new ReportStringFilter()),
                new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures, false),
                new(RootNode, HeaderEnum.StatusName,      true, 1.0f, new ReportListFilter(HeaderEnum.StatusName, request, enableUiFeatures)),
                new(RootNode, HeaderEnum.NotificationsAllStatuses, true, 1.0f, new ReportListFilter(HeaderEnum.NotificationsAllStatuses, request, enableUiFeatures)),
                new(RootNode, HeaderEnum.NotificationsAlerts,                true, 1.0f, new ReportListFilter(HeaderEnum.NotificationsAlerts, request, enableUiFeatures)),
                new(RootNode, HeaderEnum.NotificationsSendEmail,              true, 1.0f, new ReportListFilter(HeaderEnum.NotificationsSendEmail, request, enableUiFeatures)),
                new(RootNode, HeaderEnum.NotificationsSendText,        true, 1.0f, new ReportListFilter(HeaderEnum.NotificationsSendText, request, enableUiFeatures)),
            ];

            // The prepared child list is assigned as a whole through the UI-thread helper.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
            });
        }

        public override ReportTypes ReportType => ReportTypes.NotificationDiagnostics;

        protected override string GetQueryFromClause(List<DbParameter> parameters) => "Notifications AS notif";

        /// <summary>
        /// The INNER JOIN to Locations drops notifications whose source location row does not
        /// exist. The LEFT JOINs keep notifications with no destination employee, group or status,
        /// and those columns come back null. The closure join returns one row per ancestor of the
        /// source location, and BuildWhereList narrows these rows to the current location.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters) =>
            @" 
                -- Source Location
                INNER JOIN Locations AS sl ON sl.ID = notif.SourceLocationID

                -- Destination Employee Node
                LEFT JOIN Employees e ON e.ID = notif.DestEmployeeID

                -- Destination Group Name
                LEFT JOIN Groups AS g ON g.ID = notif.DestGroupID

                -- Status Type
                LEFT JOIN StatusTypes AS st ON st.ID = notif.StatusID
                LEFT JOIN CustomText as ct ON ct.ID = st.NameTextID

                -- Current Location Filter
                INNER JOIN LocationsClosure tree ON tree.Descendant = notif.SourceLocationID
            ";

        /// <summary>
        /// A parameter is added to the shared list on every call, and its name is written into the
        /// condition text. For example, with current location 7, a notification remains only if its
        /// source location has a closure row whose Ancestor is 7. The condition relies on the
        /// "tree" alias defined in the join clause.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            string currentlocationIdParamName = "@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(currentlocationIdParamName, SqlDbType.Int, mRequest.CurrentLocationId));
            return new List<string>()
            {
                $"tree.Ancestor = {currentlocationIdParamName}"
            }.Concat(base.BuildWhereList(headers, parameters));
        }

        public static AbstractReport CreateDiagnosticReport(DbConnectionStringBuilder dbConnectionString, int currentLocationId)
        {
            // The request created by the base factory is discarded, and only the report is
            // returned.
            return CreateDiagnosticReport(ReportTypes.NotificationDiagnostics, dbConnectionString, currentLocationId, out _);
        }
    }
}
