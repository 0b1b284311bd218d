/*
 * Lists tools whose home location lies under the current location, with grouping, storage
 * location, device, tool, quantity and deleted-item columns. The constructor adopts a supplied
 * tree or builds the default one, and in either case relabels the deleted-items node. The query
 * starts from Tools, aggregates issued quantities per tool and pulls in optional fragments. Those
 * fragments come from public static helpers that the pocket and maintenance reports also call, and
 * the helpers assume the tools table is aliased t. The WHERE list hides deactivated tools unless
 * the deleted-items header is requested. The ORDER BY list follows the selected group-by headers.
 */
using Database;
using Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class ToolInventoryReport : AbstractReport
    {
        public override ReportTypes ReportType
        {
            get { return ReportTypes.ToolInventory; }
        }

        // define the structure of the report
        public ToolInventoryReport(WcfReportRequestData request, Nodes.ReportTreeNode rootNode,
            bool enableUiFeatures) : base(request)
        {
            // set the top level description
            this.Description = GUIStrings.ToolInventoryDescription;

            if (rootNode != null)
            {
                this.RootNode = rootNode;
            }
            else
            {
                // These are the headers offered under the group-by node, and BuildOrderByList
                // later reads them back.
                var groupByHeaders = new List<ReportHeadersEnum>()
                {
                    ReportHeadersEnum.GroupByParentToolPartNumber,
                    ReportHeadersEnum.GroupByParentToolDescription,
                    ReportHeadersEnum.GroupByParentToolCustomerID,
                    ReportHeadersEnum.GroupByParentSerialNumber,
                    ReportHeadersEnum.GroupByParentToolID,
                    ReportHeadersEnum.GroupByParentUser01,
                    ReportHeadersEnum.GroupByParentUser02,
                    ReportHeadersEnum.GroupByParentTag,
                    ReportHeadersEnum.GroupByParentChildLocation,
                    ReportHeadersEnum.GroupByDrawer,
                    ReportHeadersEnum.GroupByStorageLocationName,
                    ReportHeadersEnum.GroupByStorageLocationCustomerID
                };
                
                var quantityNode = new Nodes.ToolQuantityNode(this.RootNode);
                // Total quantity is selected by default; First throws if ToolQuantityNode ever
                // lacks that header.
                quantityNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.TotalQuantity).ColumnSelected = true;

                // The children go under the root in this order: group-by, storage locations,
                // sub-storage locations, tool, quantities, deleted items.
                this.RootNode.Children.AddRange(new List<Nodes.ReportTreeNode>()
                {
                    // Group By
                    new Nodes.GroupByNode(this.RootNode, groupByHeaders, false, null),				

                    // Storage Locations
                    new Nodes.ToolLocationNode(this.RootNode, false, null),

                    // Sub-Storage Locations
                    new Nodes.DeviceLocationNode(this.RootNode, true, null, request, enableUiFeatures),

                    // Tool Node
                    new Nodes.ToolTreeNode(this.RootNode, true, null, request, enableUiFeatures, true, true),

                    // Quantities
                    quantityNode,

                    // Deleted Items
                    new Nodes.ReportTreeNode(this.RootNode, ReportHeadersEnum.ToolDeactivated, false, 1f, null, true, null, false)
                }, false);
            }

            // This runs for both supplied and default trees. The null-conditional skips the rename
            // when no direct child carries the ToolDeactivated header.
            this.RootNode.Children
                .FirstOrDefault(c => c.ColumnHeader == ReportHeadersEnum.ToolDeactivated)
                ?.OverrideEditorDisplayName(GUIStrings.DeletedItemsShow);
        }

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            // The helpers GetIssuedToolEmployeeJoinClause, GetAssignedEmployeeJoinClause and
            // GetToolStatusesJoinClause join on t.ID, so this alias must stay t.
            return $"Tools AS t";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // Placeholder {0} is 3 and feeds the IssuedTools subquery. For one tool with issue
            // rows of quantity 2 (behavior 1) and 5 (behavior 3), MAX is 3, so
            // AffectedIssuedQuantity is 0 and TotalIssuedQuantity is 7. With behaviors 1 and 2,
            // both totals are 7. The INNER JOINs drop tools that lack a master tool or a home
            // location. Placeholders {3} through {6} may be empty strings.
            return string.Format(@" 
                INNER JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
                INNER JOIN Locations AS tl ON t.HomeLocationID = tl.ID
                LEFT JOIN Locations AS stl ON t.DeviceLocationID = stl.ID
                LEFT JOIN Devices AS d ON stl.ID = d.InventoryLocationID
                LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
                LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
                LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID
                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
                LEFT JOIN Tags as tag ON t.ID = tag.ToolID
                LEFT JOIN Compartments as compt ON compt.ToolID = t.ID
                LEFT JOIN
                (
	                SELECT 
		                ToolID,
		                CASE WHEN MAX(IssueBehavior) = {0} THEN 0 ELSE SUM(Quantity) END AS AffectedIssuedQuantity,
                        SUM(Quantity) AS TotalIssuedQuantity
	                FROM IssuedTools
		                GROUP BY ToolID
                ) AS itq ON t.ID = itq.ToolID
                LEFT JOIN
                ( 
                    {1}
                ) AS ln ON ln.locID = t.HomeLocationID
                LEFT JOIN
                (
                    {2}
                ) AS parent ON t.ID = ChildId
                {3}
                            
                {4}
                {5}
                {6}
            ", 3, Nodes.ToolLocationNode.StorageLocationNamesQuery(),
            Nodes.ToolParentNode.ToolParentWithGroupByQuery, GetToolStatusesJoinClause(RootNode),
            GetIssuedToolEmployeeJoinClause(), GetAssignedEmployeeJoinClause(), GetDeviceParentJoinClause(RootNode));
        }

        /// <summary>
        /// The it and it_emp aliases join on t.ID, so the caller must alias tools as t. A tool with
        /// several IssuedTools rows produces one row for each.
        /// </summary>
        public static string GetIssuedToolEmployeeJoinClause()
        {
            return @"LEFT JOIN IssuedTools it ON it.ToolID = t.ID
  LEFT JOIN Employees it_emp ON it_emp.ID = it.EmployeeID
";
        }

        /// <summary>
        /// The at and at_emp aliases join on t.ID. A tool with several assignments produces one row
        /// for each.
        /// </summary>
        public static string GetAssignedEmployeeJoinClause()
        {
            return @"LEFT JOIN AssignedTools at ON at.ToolId = t.ID
  LEFT JOIN Employees at_emp ON at_emp.ID = at.EmployeeId
";
        }

        /// <summary>
        /// Returns an empty string unless the tree contains a ToolStatuses or ToolStatusesStacked
        /// header, or a direct root child has the ToolCondition header. joinOnToolIdString lets a
        /// caller join on a column other than t.ID.
        /// </summary>
        public static string GetToolStatusesJoinClause(Nodes.ReportTreeNode rootNode, string joinOnToolIdString = "t.ID")
        {
            if (!rootNode.ContainsHeader(ReportHeadersEnum.ToolStatuses) && !rootNode.ContainsHeader(ReportHeadersEnum.ToolStatusesStacked) &&
                rootNode.Children.FirstOrDefault(c => c.ColumnHeader == ReportHeadersEnum.ToolCondition) == null)
            {
                return string.Empty;
            }

			string toolStatusTableString = null;
		    // The engine is checked only after the early return, so an unsupported engine throws
		    // NotSupportedException only when status columns are needed.
		    switch (DalFactory.SQLEngine)
		    {
                case DalFactory.SQLEngineType.SQLServer:
                    // For each ToolStatus row, FOR XML PATH concatenates ',' plus each StatusID of
                    // that tool, and STUFF removes the first character. For example, ",1,4"
                    // becomes "1,4". DISTINCT collapses the duplicate rows produced by the outer
                    // select over ToolStatus.
                    toolStatusTableString = @"
    SELECT DISTINCT
        ts.ToolID AS ToolID, 
        STUFF
        (
            (
                SELECT ',' + CAST(StatusID as varchar)
                FROM ToolStatus ts_ts
                WHERE ts_ts.ToolID = ts.ToolID
                FOR XML PATH ('')
            ), 1, 1, ''
        ) AS StatusIdList 
    FROM ToolStatus as ts
";
                    break;
                // On SQLite, GROUP_CONCAT gives the same comma-separated list directly.
                case DalFactory.SQLEngineType.SQLite:
                    // Inside the verbatim string, "","" is a single ',' separator, and GROUP BY
                    // gives one row per tool.
                    toolStatusTableString = @"
    SELECT 
        ToolID,
        GROUP_CONCAT(ts.StatusID, "","") as StatusIdList 
    FROM ToolStatus ts
    GROUP BY ts.ToolID
";
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Tools with no ToolStatus rows get a null StatusIdList from this LEFT JOIN.
            return @"
LEFT JOIN
(
    " + toolStatusTableString + @"
) AS ts_Grp ON " + joinOnToolIdString + @" = ts_Grp.ToolID";
        }

        /// <summary>
        /// Adds the join only when some root child has a selected DeviceParentLocationObject child.
        /// The fragment joins on d.InventoryLocationID, so the caller's query must alias Devices as
        /// d.
        /// </summary>
        public static string GetDeviceParentJoinClause(Nodes.ReportTreeNode rootNode)
        {
            // Only direct children of the root's children are searched, so a device parent group
            // nested deeper does not add the join.
            var exists = rootNode.Children.FirstOrDefault(c => c.Children.Any(c1 => c1.ColumnHeader == ReportHeadersEnum.DeviceParentLocationObject && c1.ColumnSelected));
            if (exists == null)
            {
                return string.Empty;
            }

            // Depth = 1 selects the single closure row linking the device's inventory location to
            // its immediate parent, which dpl then resolves.
            return @"
LEFT JOIN LocationsClosure dplc ON dplc.Descendant = d.InventoryLocationID AND dplc.Depth = 1
LEFT JOIN Locations dpl ON dpl.ID = dplc.Ancestor
";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            string currentLocationIdParameterString = $"@where_currentlocationid";
            // Adds the Int parameter for the current location; the condition below refers to it by
            // name.
            parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameterString, SqlDbType.Int, mRequest.CurrentLocationId));

            // Tools are kept when their HomeLocationID is listed as a Descendant of the current
            // location in LocationsClosure.
            List<string> conditions = new List<string>()
            {
                $@"
                    t.HomeLocationID IN
                    (
                        SELECT Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = {currentLocationIdParameterString}
                    )"
            };

            // Deactivated tools appear only when the ToolDeactivated header is among the requested
            // headers; otherwise t.Deactivated = 0 filters them out.
            if (!headers.Any(h => h.Name == ReportHeadersEnum.ToolDeactivated))
            {
                conditions.Add($"t.Deactivated = 0");
            }
                
            return conditions.Concat(base.BuildWhereList(headers, parameters));
        }

        protected override IEnumerable<string> BuildOrderByList()
        {
            // Requires a root child with the GroupByObject header; First throws
            // InvalidOperationException when a supplied tree has none. Only selected children
            // whose header passes IsGroupByHeader count, and they keep their child order.
            IEnumerable<Nodes.ReportTreeNode> groupByNodes = from node in RootNode.Children.Where(x => x.ColumnHeader == ReportHeadersEnum.GroupByObject).First().Children
                                                       where node.ColumnHeader.IsGroupByHeader() && node.ColumnSelected
                                                       select node;
            // Each selected group-by header is mapped to its column expression through
            // ColumnStrings.
            return from node in groupByNodes select ColumnStrings[node.ColumnHeader];
        }
    }
}
