/*
 * Builds a report of which employees hold which access profiles at each active device under the
 * request's current location. Profiles come from two sources merged with UNION: grants made to an
 * employee directly at a location, and grants made to a group at a location, reached through the
 * employee's group membership. Through the closure table, a grant made at a location reaches every
 * descendant location in that table. Rows are ordered by location and then by employee. Unlike the
 * other reports, the column nodes are appended to the root's existing child collection rather than
 * assigned on the UI thread.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database;

namespace ToolControlReports.Reports
{
    public class DeviceAccessReport : AbstractReport
    {
        /// <summary>
        /// Here the report type is a get-only auto property set once at construction, while the
        /// sibling reports use an expression body.
        /// </summary>
        public override ReportTypes ReportType { get; } = ReportTypes.DeviceAccess;

        public DeviceAccessReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            this.Description = GUIStrings.DeviceAccessDescription;

            // When a root node is supplied it is used as is and the constructor returns before any
            // columns are added.
            if (rootNode != null)
            {
                this.RootNode = rootNode;
                return;
            }

            // displaydata refers to the root's existing child collection, so the nodes added below
            // go straight into the tree.
            ObservableCollectionRange<ReportTreeNode> displaydata = this.RootNode.Children;
            List<ReportTreeNode> childList = new List<ReportTreeNode>
            {
                new DeviceLocationNode(this.RootNode, true, null, request, enableUiFeatures),
                new EmployeeTreeNode(this.RootNode, true, null, request, enableUiFeatures),

                new ReportTreeNode(this.RootNode,
                                   ReportHeadersEnum.ProfileSource,
                                   true,
                                   2.0F,
                                   new ReportStringFilter()),

                new ReportTreeNode(this.RootNode,
                                   ReportHeadersEnum.ProfileName,
                                   true,
                                   2.0F,
                                   new ReportStringFilter())
            };
            // The nodes are appended in place on the calling thread, with no UI-thread helper,
            // unlike the other reports.
            displaydata.AddRange(childList, false);
        }

        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            return "Devices d";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // Each branch of the UNION turns a grant at an ancestor location into rows for all of
            // its descendants. For example, a grant of profile P to employee 4 at location 2 gives
            // a row (9, 4, P, source name) for a device location 9 listed under 2. UNION drops
            // rows that repeat all four values. The INNER JOIN drops devices that have no profile
            // reaching them. SourceName holds the location name for direct grants and the group
            // name for group grants.
            return @" 
INNER JOIN Locations stl ON stl.ID = d.InventoryLocationID
INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID
LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
INNER JOIN 
 (
  SELECT
       tree.Descendant
       ,elp.EmployeeId
       ,p.Name AS ProfileName
       ,loc.Name AS SourceName
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Locations loc ON loc.Id = elp.LocationId
    INNER JOIN Profiles p ON elp.ProfileId = p.ID

UNION

  SELECT
       tree.Descendant
       ,eg.EmployeeId
       ,p.Name
       ,g.Name
  FROM LocationsClosure tree
       INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
       INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       INNER JOIN Groups g ON eg.GroupId = g.Id
       INNER JOIN Profiles p ON p.ID = glp.ProfileId
) all_profiles ON all_profiles.Descendant = stl.ID
INNER JOIN Employees e ON e.ID = all_profiles.EmployeeId
" + ToolInventoryReport.GetDeviceParentJoinClause(this.RootNode) + @"
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // The current location id goes in as a named parameter; tree.Ancestor then limits
            // devices to those under that location.
            var paramCurrentLocationId = "@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(paramCurrentLocationId, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));
            var whereClauses = new List<string>()
            {
                "tree.Ancestor = " + paramCurrentLocationId,
                "stl.Deactivated = 0"
            };
            return whereClauses.Concat(base.BuildWhereList(headers, parameters));
        }

        protected override IEnumerable<string> BuildOrderByList()
        {
            // Sorting by stl.ID and then e.ID groups each device location's rows together, with
            // employees in id order inside each group.
            return new List<string> { "stl.ID", "e.ID" };
        }
    }
}
