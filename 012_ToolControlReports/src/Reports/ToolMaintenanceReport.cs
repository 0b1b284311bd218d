/*
 * Builds a report with one row per maintenance record of tools whose home location lies under the
 * current location. The constructor adopts a supplied tree or replaces the root's children with
 * storage location, device, tool and maintenance branches. The query starts from Tools and INNER
 * JOINs the maintenance tables, so tools without maintenance records do not appear. The WHERE list
 * keys on the joined LocationsClosure row and drops tools whose home location is deactivated.
 */
using Database;
using Reports;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlReports.Reports
{
    public class ToolMaintenanceReport : AbstractReport
    {
        public override ReportTypes ReportType
        {
            get { return ReportTypes.ToolMaintenance; }
        }

        // define the structure of the report
        public ToolMaintenanceReport(WcfReportRequestData request, Nodes.ReportTreeNode rootNode,
            bool enableUiFeatures) : base(request)
        {
            // set the top level description
            this.Description = GUIStrings.ToolMaintenanceDescription;

            if (rootNode != null)
            {
                this.RootNode = rootNode;
            }
            else
            {
                // The whole Children collection is replaced with a new one holding the four
                // branches.
                this.RootNode.Children = new ObservableCollectionRange<Nodes.ReportTreeNode>
                {
                    // storage locations
                    new Nodes.ToolLocationNode(this.RootNode, false, null),

                    // sub-storage locations
                    new Nodes.DeviceLocationNode(this.RootNode, true, null, request, enableUiFeatures),

                    // tool
                    new Nodes.ToolTreeNode(this.RootNode, true, null, request, enableUiFeatures, true, true),

                    // maintenance nodes	
                    new Nodes.MaintenanceNode(this.RootNode, true, null, request, enableUiFeatures)
                    {
                        IsExpanded = true
                    }
                };
            }
        }

        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            return "Tools AS t";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // Each fragment ends in a space, so the concatenation keeps tokens apart; dropping one
            // would merge words such as "mt.ID INNER". The INNER JOIN to LocationsClosure yields
            // one row per ancestor of the home location. The tree.Ancestor condition in
            // BuildWhereList then keeps only the row for the current location. The helper
            // fragments at the end may be empty strings.
            return $" " +
              $"INNER JOIN MasterTools AS mt ON t.MasterToolID = mt.ID " +
              $"LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID " +
              $"INNER JOIN Locations AS tl ON t.HomeLocationID = tl.ID " +
              $"INNER JOIN LocationsClosure tree ON tree.Descendant = t.HomeLocationID " +
              $"INNER JOIN ToolMaintenance tm ON tm.ToolID = t.ID " +
              $"INNER JOIN MasterMaintenance mm ON mm.ID = tm.MasterMaintenanceID " +
              $"INNER JOIN MaintenanceTypes mTypes ON mTypes.ID = mm.MaintenanceTypeID " +
              $"INNER JOIN CustomText ct ON ct.ID = mTypes.CustomTextID " +
              $"LEFT JOIN Locations AS stl ON t.DeviceLocationID = stl.ID " +
              $"LEFT JOIN Devices AS d ON stl.ID = d.InventoryLocationID " +
              $"LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID " +
              $"LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID " +
              $"LEFT JOIN Tags as tag ON t.ID = tag.ToolID " +
              $"LEFT JOIN Compartments as compt ON compt.ToolID = t.ID " +
              $"LEFT JOIN " +
              $"( " +
                    $"{Nodes.ToolLocationNode.StorageLocationNamesQuery()}" +
              $") AS ln ON ln.locID = t.HomeLocationID " +
              $"LEFT JOIN " +
              $"( " +
                    $"{Nodes.ToolParentNode.ToolParentQuery}" +
              $") AS parent ON t.ID = ChildId " +
              $"{ToolInventoryReport.GetToolStatusesJoinClause(RootNode)} " +
              $"{ToolInventoryReport.GetIssuedToolEmployeeJoinClause()} " +
              $"{ToolInventoryReport.GetAssignedEmployeeJoinClause()} " +
              $"{ToolInventoryReport.GetDeviceParentJoinClause(RootNode)} ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // The same placeholder name is used as in the other reports, and its value is added as
            // an Int parameter.
            string currentLocationIdParameterString = $"@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameterString, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            // tree.Ancestor relies on the tree alias from the join clause. tl.Deactivated = 0
            // filters on the home location's flag; the tool's own Deactivated column is not tested
            // here.
            List<string> additionalConditions = new List<string>()
            {
                $"tree.Ancestor = {currentLocationIdParameterString}",
                $"tl.Deactivated = 0"
            };

            return additionalConditions.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
