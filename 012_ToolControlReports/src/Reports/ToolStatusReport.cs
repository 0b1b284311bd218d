/*
 * Lists tool status records for active tools homed in the current location's subtree, giving one
 * row per status record with its tool, master tool, location, device, employees and localized
 * status name. The constructor either reuses a supplied column tree or builds the default columns.
 * The overrides supply the FROM alias ts, the join text and the where conditions, and sort with
 * the most recent status first within each tool. Several join fragments come from shared helpers,
 * and two of them are built from RootNode, so the tree in place at query time shapes the joins.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Reports;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlReports.Nodes.ToolParentNode;
using static ToolControlReports.Reports.ToolInventoryReport;
using static Database.DalFactory;
using System.Data;

namespace ToolControlReports.Reports
{
    public class ToolStatusReport : AbstractReport
    {
        #region Constructors
        // Constructor
        public ToolStatusReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            // The description is set before the rootNode check, so it also applies when a tree is
            // passed in.
            Description = GUIStrings.ToolStatusDescription;

            //If we already have a rootnode then it was passed in via the contstructor and we should just use that.
            //otherwise we should build the rootnode here.
            if (rootNode != null)
            {
                // A supplied tree is used unchanged; request and enableUiFeatures then play no
                // part in the columns.
                RootNode = rootNode;
                return;
            }

            // As in the file's other reports, the boolean after each header sets whether that
            // column is visible at first: only status name, date applied and status notes are. The
            // notes column passes no filter and formats its values through its own converter.
            RootNode.Children.AddRange(new List<ReportTreeNode>
            {
                new ToolLocationNode(RootNode, false, null),
                new DeviceLocationNode(RootNode, false, null, request, enableUiFeatures),
                new ToolTreeNode(RootNode, false, null, request, enableUiFeatures, false, false),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolStatusId, false, 1.0f, new ReportIntFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.StatusName, true, 1.0f, new ReportListFilter(ReportHeadersEnum.StatusName, request, enableUiFeatures)),
                new EmployeeTreeNode(RootNode, false, null, request, enableUiFeatures),
                new ReportTreeNode(RootNode, ReportHeadersEnum.DateApplied, true, 1.6f, new ReportDateTimeFilter(false, true)),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolStatusNotes, true, 1.0f, null, true, null, false,
                    converter: new ToolStatusNotesReportDataConverter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GroupName, false, 1.0f, new ReportListFilter(ReportHeadersEnum.GroupName, request, enableUiFeatures)),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GenerateWarning, false, 1.0f, new ReportListFilter(ReportHeadersEnum.GenerateWarning, request, enableUiFeatures)),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GenerateAlert, false, 1.0f, new ReportListFilter(ReportHeadersEnum.GenerateAlert, request, enableUiFeatures))
            });
        }
        #endregion Constructors

        #region Properties
        public override ReportTypes ReportType => ReportTypes.ToolStatus;
        #endregion Properties

        #region AbstractReport Overrides

        /// <summary>
        /// The ts alias is used by the joins, the ordering and the shared join helpers given
        /// "t.ID".
        /// </summary>
        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            return $@"ToolStatus AS ts";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // The inner joins to Tools, MasterTools, home Locations, StatusTypes and CustomText
            // drop any status row missing one of them. Device, pocket, employee, tag and
            // compartment data are left joined, so gaps there give NULL columns instead of losing
            // rows. ToolParentQuery comes from the static import of ToolParentNode and is matched
            // on ChildId.
            return $@" 
                INNER JOIN Tools AS t ON ts.ToolID = t.ID
                INNER JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
                INNER JOIN Locations AS tl ON t.HomeLocationID = tl.ID
                LEFT JOIN Locations AS stl ON t.DeviceLocationID = stl.ID
                LEFT JOIN Devices AS d ON stl.ID = d.InventoryLocationID
                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
                LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID
                INNER JOIN StatusTypes AS st ON ts.StatusID = st.ID
                INNER JOIN CustomText as ct ON st.NameTextID = ct.ID
                LEFT JOIN Employees AS e ON ts.EmployeeID = e.ID
                LEFT JOIN Tags as tag ON t.ID = tag.ToolID
                LEFT JOIN Compartments as compt ON compt.ToolID = t.ID
                LEFT JOIN
                ( 
                    {ToolLocationNode.StorageLocationNamesQuery()}
                ) AS ln ON ln.locID = t.HomeLocationID
                LEFT JOIN
                (
                    {ToolParentQuery}
                ) AS parent ON t.ID = ChildId
                {GetToolStatusesJoinClause(RootNode, "t.ID")}
                {GetIssuedToolEmployeeJoinClause()}
                {GetAssignedEmployeeJoinClause()}
                {GetDeviceParentJoinClause(RootNode)}
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            var locationIdParameter = "@where_currentlocationid";

            // The parameter goes into the same list that the base where builder receives next.
            parameters.Add(DalFactory.GetDbParameter(locationIdParameter, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            // Rows are limited to tools homed anywhere under the current location that are not
            // deactivated.
            var whereList = new List<string>
            {
                $@"
                        t.HomeLocationID IN
                        (
                            SELECT Descendant
                            FROM LocationsClosure tree
                            WHERE tree.Ancestor = {locationIdParameter}
                        )",
                "t.Deactivated = 0"
            };

            return whereList.Concat(base.BuildWhereList(headers, parameters));
        }

        protected override IEnumerable<string> BuildOrderByList()
        {
            // All four keys sort descending, so within one tool the latest DateApplied comes
            // first.
            return new List<string>
            {
                "mt.PartNumber Desc",
                "ln.thePath DESC",
                "ts.ToolID DESC",
                "ts.DateApplied DESC",
            };
        }
        #endregion AbstractReport Overrides
    }
}
