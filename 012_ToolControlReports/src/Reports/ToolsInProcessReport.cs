/*
 * Lists tools in process, where each row refers either to a regular tool through ToolID or to a
 * personal tool through PersonalToolID. Originator, responsible employee, location and optional
 * destination are joined in. The status comes from ToolStatus for regular tools or from the
 * personal tool's StatusFlags bitmask, limited to the statuses whose IsToolProcessStatus is true.
 * Rows with no such status are dropped, and a row is kept when either the tool's home location or
 * the in-process location lies under the current location. A supplied column tree is reused;
 * otherwise the constructor installs a default one.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Reports;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GUIStrings = ToolControlSystem.LocalizedText.GUIStrings;
using static ToolControlReports.Nodes.ToolParentNode;
using static ToolControlReports.Reports.ToolInventoryReport;
using static Database.DalFactory;
using System.Data;

namespace ToolControlReports.Reports
{
    public class ToolsInProcessReport : AbstractReport
    {
        #region Constructors
        // Constructor
        public ToolsInProcessReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            // The description is set before the rootNode check, so reused trees keep it.
            Description= GUIStrings.ToolsInProcessReportDescription;

            //If we already have a rootnode then it was passed in via the contstructor and we should just use that.
            //otherwise we should build the rootnode here.
            if (rootNode != null)
            {
                //Make sure that the RootNode used for report is the same as the RootNode passed in.
                RootNode = rootNode;
                // Returning here leaves the supplied tree's columns untouched.
                return;
            }

            // The status name comes first and is the only non-date column initially visible;
            // personal tool and in-process originator, responsible, location and destination nodes
            // extend the usual tool columns.
            var col = new ObservableCollectionRange<ReportTreeNode>
            {
                new ReportTreeNode(RootNode, ReportHeadersEnum.TipStatusName, true, 1.0f, new ReportListFilter(ReportHeadersEnum.TipStatusName, request, enableUiFeatures)),
                new ToolLocationNode(RootNode, false, null),
                new DeviceLocationNode(RootNode, false, null, request, enableUiFeatures),
                new ToolTreeNode(RootNode, false, null, request, enableUiFeatures, false, false),
                new PersonalToolNode(RootNode, false, null, request, false, enableUiFeatures),
                new ReportTreeNode(RootNode, ReportHeadersEnum.TipStartTime, true, 1.6f, new ReportDateTimeFilter(false, true)),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GroupName, false, 1.0f, new ReportStringFilter()),
                new EmployeeTIPOriginatorNode(RootNode, false, null, request, enableUiFeatures),
                new EmployeeTIPResponsibleNode(RootNode, false, null, request, enableUiFeatures),
                new TipLocationNode(RootNode, false, null, request),
                new TipDestEmployeeNode(RootNode, false, null, request, enableUiFeatures),
                new TipDestLocationNode(RootNode, false, null, request),
            };

            // Assigning the collection replaces RootNode.Children outright instead of adding to
            // the existing children.
            RootNode.Children = col;
        }
        #endregion Constructors

        #region Properties
        public override ReportTypes ReportType => ReportTypes.ToolsInProcess;
        #endregion Properties

        #region AbstractReport Overrides

        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            // The tip alias is referenced by the joins and by the where list.
            return $@"ToolsInProcess tip";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // Tools is left joined because a personal tool row has no ToolID; its t columns are
            // then NULL. The originator, responsible employee and location are inner joins, so an
            // in-process row missing any of them is left out. In the status join, CAST to bigint
            // keeps POWER from overflowing int once a status id reaches 31. With status id 3, 2^3
            // = 8, and flags 10 (binary 1010) & 8 = 8, so the status matches. The generated list
            // reads like "st.ID = 4 OR st.ID = 7" when those two ids qualify.
            return $@"
                LEFT JOIN Tools t ON t.ID = tip.ToolID
                LEFT JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
                LEFT JOIN Locations AS tl ON t.HomeLocationID = tl.ID
                LEFT JOIN Pockets AS pkt ON pkt.ID = t.PocketID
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
                    {ToolParentQuery}
                ) AS parent ON t.ID = ChildId

                LEFT JOIN PersonalTools pt ON pt.ID = tip.PersonalToolID
                LEFT JOIN Employees pto ON pto.ID = pt.OwnerID

                LEFT JOIN Tags trTag ON trTag.TrackingID = tip.TrackingID
                INNER JOIN Employees tipoe ON tipoe.ID = tip.OriginatorID
                INNER JOIN Employees tipre ON tipre.ID = tip.RespEmpID
                INNER JOIN Locations tiploc ON tiploc.ID = tip.LocationID
                LEFT JOIN Employees tipdestemp ON tipdestemp.ID = tip.DestEmpId
                LEFT JOIN Locations tipdestloc ON tipdestloc.ID = tip.DestLocationId
                /* The following joins are used to get the status related to a tool in process.  For normal ATC tools it comes from the tool status table.
                   For personal tools there is a flagged enumeration, StatusFlags, that is anded with 2 ^ the value of the status id and checked for a non 0 value.
                   It is also filtered so that only tool in process statuses are a match.
                    */
                LEFT JOIN ToolStatus ts ON ts.ToolID = t.ID
                LEFT JOIN StatusTypes st ON (ts.StatusID = st.ID OR (pt.StatusFlags & POWER(CAST(2 as bigint), st.ID) <> 0))  
                    AND ({string.Join(" OR ", EnumHelpers.ValuesWhereTrue<ToolStatuses>(ts => ts.IsToolProcessStatus()).Cast<int>().Select(id => $@"st.ID = {id}"))})
                LEFT JOIN CustomText as ct ON st.NameTextID = ct.ID
                {GetToolStatusesJoinClause(RootNode, "t.ID")}
                {GetIssuedToolEmployeeJoinClause()}
                {GetAssignedEmployeeJoinClause()}
                {GetDeviceParentJoinClause(RootNode)}
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            var locationIdParameter = "@where_currentlocationid";

            // One parameter serves both subqueries below, since each names it by the same text.
            parameters.Add(DalFactory.GetDbParameter(locationIdParameter, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            // The OR lets personal tool rows in, because their t.HomeLocationID is NULL and only
            // tip.LocationID can place them under the current location. "st.ID IS NOT NULL" turns
            // the left status join into a required match, dropping rows, including extra
            // ToolStatus rows of a tool, whose status is not an in-process one.
            var whereList = new List<string>
            {
                $@"
                        (
                            t.HomeLocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {locationIdParameter}
                            )

                            OR

                            tip.LocationID IN
                            (
                                SELECT Descendant
                                FROM LocationsClosure tree
                                WHERE tree.Ancestor = {locationIdParameter}
                            )
                        )",
                "st.ID IS NOT NULL"
            };

            // Base conditions are appended after these two, and the same parameter list is passed
            // on.
            return whereList.Concat(base.BuildWhereList(headers, parameters));
        }
        #endregion AbstractReport Overrides
    }
}
