/*
 * Lists individual tool issue records from IssuedTools, joined to the tool, the issuing employee,
 * the master tool, the home location and many optional location, device, unit and parent lookups.
 * The constructor either adopts a saved tree after removing its Configuration column or builds a
 * default column set, which it assigns through the UI thread helper. BuildWhereList limits rows to
 * non-deactivated tools that are homed or issued under the requester's current location. It then
 * appends the conditions from the headers.
 */
namespace ToolControlReports.Reports
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using Database;
    using ToolControlOperations;
    using ToolControlReports.Nodes;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public class ToolsIssuedReport : AbstractReport
    {
        /// <summary>
        /// A saved tree is changed in place: only the first top-level Configuration child found is
        /// removed, and a tree without one is kept unchanged.
        /// </summary>
        public ToolsIssuedReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            Description = GUIStrings.ToolsIssuedDescription;
            if (rootNode != null)
            {
                var configurationNode = rootNode.Children.FirstOrDefault(t => t.ColumnHeader == ReportHeadersEnum.Configuration);
                if (configurationNode != null)
                {
                    rootNode.Children.Remove(configurationNode);
                }

                RootNode = rootNode;
            }
            else
            {
                // Default column set; DeviceLocationNode and the tool device column start unselected.
                var nodes =
                    new List<ReportTreeNode>
                        {
                            new ToolLocationNode(RootNode, true, null),
                            new DeviceLocationNode(RootNode, false, null, request, enableUiFeatures),
                            new ToolTreeNode(RootNode, true, null, request, enableUiFeatures, true, false, true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.IssuedTime,
                                true,
                                1.6f,
                                new ReportDateTimeFilter(false, true),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.IssuedQuantity,
                                true,
                                1f,
                                new ReportIntFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.WorkOrder,
                                true,
                                1f,
                                new ReportStringFilter(),
                                true),
                            new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.ToolDeviceID,
                                false,
                                2.5f,
                                new ReportListFilter(ReportHeadersEnum.Device, request, enableUiFeatures),
                                false),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.WorkLocationName,
                                true,
                                1.25f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.SubLocationName,
                                true,
                                1.25f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.ManagedOutOfBox,
                                true,
                                1.5f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.Units,
                                true,
                                1f,
                                new ReportListFilter(ReportHeadersEnum.Units, request, enableUiFeatures),
                                true)
                        };

                // The node list is built on the calling thread, while the replacement of Children
                // runs inside the delegate passed to the helper. Because a new collection is
                // created from the list, whatever children RootNode held before are discarded.
                BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                    () =>
                        {
                            RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(nodes);
                        });
            }
        }

        public override ReportTypes ReportType { get; }

        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            // IssuedTools is the driving table, aliased it, so each result row starts from one
            // issue record before the joins apply.
            return "IssuedTools AS it";
        }

        /// <summary>
        /// The four INNER JOINs drop any issue record whose tool, employee, master tool or home
        /// location row is missing. All other lookups are LEFT JOINs, so absent data leaves columns
        /// null instead of removing the row. The hideIssuedTool subquery groups by ToolID, so it
        /// adds at most one row per tool and never multiplies issue records. Two lookups come from
        /// ToolLocationNode and ToolParentNode query text. Three fragments come from
        /// ToolInventoryReport, and two of those take RootNode, so the joins vary with the tree.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // @formatter:off
            return $@" 
                INNER JOIN Tools AS t ON (t.ID = it.ToolId)
                INNER JOIN Employees AS e ON it.EmployeeID = e.ID
                INNER JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
                INNER JOIN Locations AS tl ON t.HomeLocationID = tl.ID
                LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID
                LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
                LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
                LEFT JOIN Locations AS l ON it.LocationID = l.ID
                LEFT JOIN LocationGenerics AS lg ON it.GenericID = lg.ID
                LEFT JOIN Locations AS stl ON t.DeviceLocationID = stl.ID
                LEFT JOIN Devices AS d ON stl.ID = d.InventoryLocationID
                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
                LEFT JOIN Tags as tag ON t.ID = tag.ToolID
                LEFT JOIN Compartments as compt ON compt.ToolID = t.ID
                LEFT JOIN
                ( 
                    {ToolLocationNode.StorageLocationNamesQuery()}
                ) AS ln ON ln.locID = t.HomeLocationID
                LEFT JOIN
                (
                    {ToolParentNode.ToolParentQuery}
                ) AS parent ON t.ID = ChildId
	            LEFT JOIN
	            (
	                SELECT ts.ToolID
	                FROM ToolStatus ts
	                INNER JOIN StatusTypes st ON st.ID = ts.StatusID
	                WHERE st.HideIssuedTool = 1
					GROUP BY ts.ToolID
	            ) AS hideIssuedTool ON hideIssuedTool.ToolID = it.ToolID
                {ToolInventoryReport.GetToolStatusesJoinClause(RootNode, "t.ID")}
                {ToolInventoryReport.GetAssignedEmployeeJoinClause()}
                {ToolInventoryReport.GetDeviceParentJoinClause(this.RootNode)}
            ";
            // @formatter:on
        }

        /// <summary>
        /// The location and deactivation conditions are built first and the base header conditions
        /// are appended after them, so these two always lead the list.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            var locationParamName = "@" + "where_currentlocationid";
            // The location parameter is added once but referenced twice in the condition below. It
            // is added before the base call adds its own parameters.
            parameters.Add(DalFactory.GetDbParameter(locationParamName, SqlDbType.Int, this.mRequest.CurrentLocationId));
            // The OR lets a record qualify when either the tool's home location or the location
            // where it was issued descends from the current location. For example, a tool homed
            // outside the branch but issued at a location inside it is still listed.
            var conditions = new List<string>();
            // @formatter:off
            conditions.Add($@"
                        (
                            t.HomeLocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {locationParamName}
                            )

                            OR

                            it.LocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {locationParamName}
                            )
                        )");
            // Deactivated tools are excluded even when their issue records fall inside the
            // location branch.
            conditions.Add("t.Deactivated = 0");
            // @formatter:on
            return conditions.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
