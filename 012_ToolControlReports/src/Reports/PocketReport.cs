/*
 * Builds a report with one row per pocket under the current location, extended by the pocket's
 * device, master tool and the tools stored in it. The constructor either adopts a caller's node
 * tree or builds a default tree of device, pocket and tool branches. The overrides supply the
 * FROM, JOIN and WHERE fragments, all keyed on the pkt alias. Several join fragments come from
 * ToolInventoryReport's static helpers, so those helpers' table aliases must match the ones used
 * here.
 */
using Database;
using Reports;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class PocketReport : AbstractReport
    {
        public override ReportTypes ReportType
        {
            get { return ReportTypes.Pocket; }
        }

        // define the structure of the report
        public PocketReport(WcfReportRequestData request, Nodes.ReportTreeNode rootNode,
            bool enableUiFeatures) : base(request)
        {
            // set the top level description
            this.Description = GUIStrings.PocketReportDescription;

            // A supplied tree replaces the default one entirely; none of the branches below are
            // added to it.
            if (rootNode != null)
            {
                this.RootNode = rootNode;
            }
            else
            {
                // The branches are parented to the existing RootNode, so it must already be set
                // when the constructor body runs.
                Nodes.DeviceLocationNode deviceLocationNode = new Nodes.DeviceLocationNode(this.RootNode, true, null, request, enableUiFeatures);

                // Only the device name, serial number and customer ID headers are passed to
                // SelectNodeHeaders for the device branch.
                deviceLocationNode.SelectNodeHeaders(new List<ReportHeadersEnum>
                {
                    ReportHeadersEnum.DeviceName,
                    ReportHeadersEnum.DeviceSerialNumber,
                    ReportHeadersEnum.DeviceCustomerID
                });

                // Master tool, drawer and pocket tolerance columns are removed from the tool
                // branch because the pocket node and its master tool node already describe them.
                Nodes.ToolTreeNode toolNode = new Nodes.ToolTreeNode(this.RootNode, true, null, request, enableUiFeatures, true, true);
                toolNode.RemoveNodeHeaders(new List<ReportHeadersEnum>
                {
                    ReportHeadersEnum.Description,
                    ReportHeadersEnum.PartNumber,
                    ReportHeadersEnum.IssueBehavior,
                    ReportHeadersEnum.MasterToolID,
                    ReportHeadersEnum.MasterTolerance,
                    ReportHeadersEnum.Drawer,
                    ReportHeadersEnum.PocketTolerance
                });

                // The three branches go under the root in device, pocket, tool order.
                this.RootNode.Children.AddRange(new List<Nodes.ReportTreeNode>
                {
                    deviceLocationNode,
                    new Nodes.PocketNode(this.RootNode, true, request, null, enableUiFeatures),
                    toolNode
                }, false);
            }
        }

        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            // Every join and the WHERE condition refer to the pkt alias, so renaming it here
            // breaks them all.
            return "Pockets AS pkt";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> c)
        {
            // LEFT JOINs keep pockets that have no device, master tool or tool, with those columns
            // null. A pocket holding several tools, or a tool with several tags, yields one row
            // per combination. The device-parent and tool-status fragments are empty strings
            // unless the root tree asks for their headers. The tool branch must use the alias t,
            // because the issued, assigned and status helper clauses join on t.ID.
            return $@" 
                -- DeviceLocationNode
                LEFT JOIN Devices AS d ON d.InventoryLocationID = pkt.LocationID
                LEFT JOIN Locations AS stl ON stl.ID  = pkt.LocationID
                LEFT JOIN LocationsContacts AS lc ON lc.LocationID = pkt.LocationID
                LEFT JOIN Employees AS re ON re.ID = lc.EmployeeID
                {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}

                -- PocketNode (contains MasterToolNode)
                LEFT JOIN MasterTools AS mt ON mt.ID = pkt.MasterToolID
                LEFT JOIN Tags as mastertag ON mastertag.MasterToolID = pkt.MasterToolID
                LEFT JOIN Units AS u ON u.ID = mt.IssueUnit
                LEFT JOIN CustomText AS ct ON ct.ID = u.CustomTextID
                LEFT JOIN Verifications AS vr ON vr.ID = mt.ReturnVerify
                LEFT JOIN Verifications AS vi ON vi.ID = mt.IssueVerify

                -- ToolTreeNode
                LEFT JOIN Tools AS t ON t.PocketID = pkt.ID
                LEFT JOIN Tags as tag ON tag.ToolID = t.ID
                {ToolInventoryReport.GetToolStatusesJoinClause(RootNode)}
                {ToolInventoryReport.GetIssuedToolEmployeeJoinClause()}
                {ToolInventoryReport.GetAssignedEmployeeJoinClause()}
                LEFT JOIN
                (
                    {Nodes.ToolParentNode.ToolParentQuery}
                ) AS parent ON ChildId = t.ID
            ";
        }

        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // The placeholder name is written into the SQL text, while its value travels as an Int
            // parameter in the shared list.
            string currentLocationIdParameterString = $"@where_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameterString, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            // Pockets are kept when their LocationID is listed as a Descendant of the current
            // location in LocationsClosure. This condition comes first, followed by whatever the
            // base class adds; the parameter is added before the base call runs.
            return new List<string>()
            {
                $@"
                    pkt.LocationID IN
                    (
                        SELECT Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = {currentLocationIdParameterString}
                    )"
            }.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
