/*
 * Lists pending updates for devices whose inventory location lies under the request's current
 * location. The constructor adopts a supplied column tree, or builds default columns that include
 * a device location node, a type column with a display converter, and an update-value column, and
 * assigns them through the UI-thread helper. The joins match each pending update to devices by
 * inventory location, add the location, closure, contact and employee tables, and append a
 * device-parent join built from the current root node. Two factory overloads wrap the base
 * diagnostic factory, and the fuller one labels the report as a service diagnostic.
 */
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
    public class PendingUpdateReport : AbstractReport
    {
        public PendingUpdateReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request)
        {
            Description = GUIStrings.PendingUpdateReportDescription;

            // A supplied root node replaces the default one, and no default columns are created.
            if (rootNode != null)
            {
                RootNode = rootNode;
                return;
            }

            // The last default column, for the update value as report text, receives false where
            // the other columns pass true.
            List<ReportTreeNode> childList =
            [
                new(RootNode, HeaderEnum.PendingUpdateID,            true, 1.0f, new ReportIntFilter()),
                new(RootNode, HeaderEnum.PendingUpdateType,          true, 1.0f, new ReportListFilter(HeaderEnum.PendingUpdateType, request, enableUiFeatures),          true, null, true, null, null, new PendingUpdateTypeReportDataConverter()),
                new(RootNode, HeaderEnum.PendingUpdateUpdateID,    true, 1.0f, new ReportIntFilter()),
                new(RootNode, HeaderEnum.PendingUpdateSecondaryID,      true, 1.0f, new ReportIntFilter()),
                new(RootNode, HeaderEnum.PendingUpdateToolID,        true, 1.0f, new ReportIntFilter()),
                new(RootNode, HeaderEnum.PendingUpdateTimeUpdated, true, 1.0f, new ReportDateTimeFilter(false, false)),

                new DeviceLocationNode(RootNode, true, null, request, enableUiFeatures, false, true),

                new(RootNode, HeaderEnum.UpdateValueAsReportText, false, 1.0f, null, true, null, true, null, null, null, false, false, true),
            ];

            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
            });
        }

        public override ReportTypes ReportType => ReportTypes.PendingUpdate;

        protected override string GetQueryFromClause(List<DbParameter> parameters) => "PendingUpdates AS pu";

        /// <summary>
        /// The device-parent join text is built from RootNode on each call, so it follows the
        /// tree's state at the time the query is assembled. The "tree" closure alias defined here
        /// is the one that BuildWhereList filters on.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters) =>
            $@" 
                INNER JOIN Devices AS d ON pu.LocationID = d.InventoryLocationID

                INNER JOIN Locations AS stl ON d.InventoryLocationID = stl.ID
                INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID

                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID

                {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}
            ";

        /// <summary>
        /// The condition binds the closure Ancestor to the current location. A pending update
        /// remains only if its device's inventory location descends from that location in the
        /// closure table. The parameter is added on every call, and its name must match the one
        /// written into the condition text.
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

        /// <summary>
        /// This overload exists for callers that do not need the request object, and it discards
        /// the request.
        /// </summary>
        public static AbstractReport CreateServiceDiagnosticReport(DbConnectionStringBuilder dbConnectionString, int currentLocationId)
        {
            return CreateServiceDiagnosticReport(dbConnectionString, currentLocationId, out WcfReportRequestData _);
        }

        /// <summary>
        /// The name formatter wraps the report name with localized strings. For example, a report
        /// name R becomes the Diagnostics text, then ": R (", then the Service text, then ")". The
        /// request produced by the base factory is passed back through the out parameter.
        /// </summary>
        public static AbstractReport CreateServiceDiagnosticReport(
            System.Data.Common.DbConnectionStringBuilder dbConnectionString,
            int currentLocationId,
            out WcfReportRequestData request)
        {
            return CreateDiagnosticReport(ReportTypes.PendingUpdate, dbConnectionString, currentLocationId, out request,
                (string reportName) => GUIStrings.Diagnostics + ": " + reportName + " (" + GUIStrings.Service + ")");
        }
    }
}
