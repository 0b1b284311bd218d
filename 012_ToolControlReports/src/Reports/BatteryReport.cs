/*
 * Builds a battery report that pairs each battery with the device whose inventory location holds
 * it, that location, and the location's contact employee. The constructor either reuses a supplied
 * root node or creates the column nodes and installs them on the UI thread. The query starts from
 * Batteries and joins through Devices to Locations and the LocationsClosure table. The where list
 * keeps only batteries under the request's current location, at active locations and with a
 * manufacturing date inside fixed bounds. The filters from the column headers, built by the base
 * class, are appended after these fixed clauses.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database;

namespace ToolControlReports.Reports
{
    /// <summary>
    /// With no access modifier the class is internal, so only this assembly can create it directly.
    /// </summary>
    class BatteryReport : AbstractReport
    {
        public BatteryReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            this.Description = GUIStrings.BatteryReportDescription;

            if (rootNode != null)
            {
                RootNode = rootNode;
            }
            else
            {
                // Columns are added one by one to a plain list, which is then assigned to the root
                // in a single step at the end.
                List<ReportTreeNode> childList = new List<ReportTreeNode>();

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatterySerialNumber,
                                                        true,
                                                        1.0F,
                                                        new ReportStringFilter(),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatterySlot,
                                                        true,
                                                        1.0F,
                                                        new ReportStringFilter(),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryChargeLevel,
                                                        true,
                                                        1.0F,
                                                        new ReportIntFilter(),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryChargeCapacity,
                                                        false,
                                                        1.0F,
                                                        new ReportIntFilter(),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryChargePercentage,
                                                        false,
                                                        1.0F,
                                                        new ReportIntFilter(),
                                                        true));

                // The battery state column pairs a list filter, built from the request and the UI
                // flag, with a data converter, so the stored state value is turned into display
                // text before it is shown.
                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryState,
                                                        true,
                                                        1.0F,
                                                        new ReportListFilter(ReportHeadersEnum.BatteryState, request, enableUiFeatures),
                                                        true,
                                                        null, 
                                                        true, 
                                                        null, 
                                                        null, 
                                                        new BatteryStateReportDataConverter()));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryError,
                                                        true,
                                                        1.0F,
                                                        new ReportStringFilter(),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryManufacturingDate,
                                                        true,
                                                        1.0F,
                                                        new ReportDateTimeFilter(false, false),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryLastUpdatedTime,
                                                        true,
                                                        1.0F,
                                                        new ReportDateTimeFilter(false, false),
                                                        true));

                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.BatteryTemp,
                                                        true,
                                                        1.0F,
                                                        new ReportFloatFilter(),
                                                        true));

                // The device location columns come from a dedicated node type; DeviceAccessReport
                // uses the same node with fewer arguments.
                childList.Add(new DeviceLocationNode(RootNode, true, null, request, enableUiFeatures, false, true));

                // This column has no filter (null) and sorting is switched off by the named
                // argument isSortAvailable.
                childList.Add(new ReportTreeNode(RootNode,
                                                        ReportHeadersEnum.DeviceStatusesStacked,
                                                        false,
                                                        1.0F,
                                                        null,
                                                        true,
                                                        isSortAvailable: false));


                // Same single assignment on the UI thread as the other reports, done only when no
                // root node was supplied.
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                                () => RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList));
            }
        }

        public override ReportTypes ReportType => ReportTypes.Battery;

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            return "Batteries AS b";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // INNER joins drop any battery whose LocationID is not some device's inventory
            // location, or whose location row is missing. LocationsClosure yields one row for each
            // ancestor recorded for the device's location, which BuildWhereList narrows to the
            // current location. The LEFT joins keep devices that have no contact employee. The
            // device parent join text comes from ToolInventoryReport and depends on RootNode.
            return @" 
                INNER JOIN Devices AS d ON b.LocationID = d.InventoryLocationID

                INNER JOIN Locations AS stl ON d.InventoryLocationID = stl.ID
                INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID

                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID

                " + ToolInventoryReport.GetDeviceParentJoinClause(RootNode) + @"
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {

            // The current location id goes into the SQL as a named parameter rather than as
            // concatenated text; the same name is used in the clause below.
            string paramCurrentLocationId = "@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(paramCurrentLocationId, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));
            // Example: with CurrentLocationId 5, only rows whose closure entry has Ancestor 5
            // survive, that is, batteries in devices under location 5. The date clauses drop
            // batteries whose ManufacturingDate is not after the fixed lower bound in the string
            // or not before the database's current UTC date expression. The alias stl refers to
            // the device's inventory location, so Deactivated = 0 applies to that location.
            var whereClauses = new List<string>
            {
                "tree.Ancestor = " + paramCurrentLocationId,
                "stl.Deactivated = 0",
                "b.ManufacturingDate > '20100101 00:00:00'",
                "b.ManufacturingDate < " + DalFactory.GETUTCDATE
            };

            // The fixed clauses come first and the header-driven clauses from the base follow;
            // both add to the same parameters list, so parameter names must not collide.
            return whereClauses.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
