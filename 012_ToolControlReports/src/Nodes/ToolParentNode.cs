/*
 * Describes the parent-tool column group of a report and supplies the SQL that fetches a tool's
 * parent data. The constructor attaches nine children, all starting unselected. Text columns get
 * string filters, the parent tool ID gets an int filter, and two user-defined field nodes read
 * their titles from the database through the request. Both query strings select one row of parent
 * columns per ToolsParentChild link, aliased with the names of the child headers. The second
 * string also repeats those values under GroupBy aliases.
 */
using System.Data.Common;
using System.Runtime.Serialization;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

using Reports;

using Database;
using Database.Getters;
using Database.Update;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ToolParentNode
        : ReportTreeNode
    {
        public ToolParentNode(
              ReportTreeNode parent
            , bool isSelected
            , ReportFilterInfo filterInfo
            , WcfReportRequestData request)

                : base(
                      parent
                    , ReportHeadersEnum.ToolParentObject
                    , isSelected
                    , 0
                    , filterInfo
                    , true)
        {
            var children = new ObservableCollectionRange<ReportTreeNode>();
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentPartNumber
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentDescription
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentCustomerID
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentSerialNumber
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentToolID
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportIntFilter()));
            // Unlike the other children, these two nodes open a connection from the request's
            // connection string while they are being built, so constructing this group needs a
            // reachable database.
            children.Add(new UserDefinedFieldNode(
                  parent: this
                , columnHeader: ReportHeadersEnum.ParentUser01New
                , isSelected: false
                , request: request));
            children.Add(new UserDefinedFieldNode(
                  parent: this
                , columnHeader: ReportHeadersEnum.ParentUser02New
                , isSelected: false
                , request: request));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentTag
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            // Filled from the ParentLocation alias in the queries below, which is the name of the
            // generic location linked on the parent-child row, not a location read from the parent
            // tool.
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ParentLocation
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            Children = children;
        }

        private ToolParentNode()
        { }

        /// <summary>
        /// The inner joins drop child links whose parent tool, or that tool's master tool, is
        /// absent. The left joins keep the row, with NULLs, when tag, generic location or
        /// top-parent data are missing. Each matching Tags row for the parent yields its own row.
        /// Drawer comes from the top parent's pocket, or else from a compartment holding the top
        /// parent. Example: pocket drawer 3 gives 3; no pocket but compartment 12 gives 12; neither
        /// gives NULL.
        /// </summary>
        public static string ToolParentQuery = @"
SELECT
	tpc.ChildId AS ChildId,
    COALESCE (topParentPocket.Drawer, topParentCompartment.CompartmentNumber) AS Drawer,
    pmt.PartNumber AS ParentPartNumber,
    pmt.Description AS ParentDescription,
    pt.CustomerID AS ParentCustomerID,
    pt.SerialNumber AS ParentSerialNumber,
    pt.ID AS ParentToolID,
    pt.User01 AS ParentUser01New,
    pt.User02 AS ParentUser02New,
    ptag.tag AS ParentTag,
    lg.Name AS ParentLocation
FROM ToolsParentChild AS tpc
INNER JOIN Tools as pt ON tpc.ParentId = pt.ID
INNER JOIN MasterTools AS pmt ON pt.MasterToolID = pmt.ID
LEFT JOIN Tags as ptag ON pt.ID = ptag.ToolID
LEFT JOIN LocationGenerics as lg ON tpc.LocationGenericsID = lg.ID
LEFT JOIN Tools as topParent ON tpc.TopParentID = topParent.ID
LEFT JOIN Pockets as topParentPocket ON topParentPocket.ID = topParent.PocketID
LEFT JOIN Compartments as topParentCompartment ON topParentCompartment.ToolID = topParent.ID
";

        /// <summary>
        /// Returns the same rows as ToolParentQuery. The extra GroupBy-prefixed columns repeat the
        /// parent values, with the location appearing as GroupByParentChildLocation.
        /// </summary>
        public static string ToolParentWithGroupByQuery = @"
SELECT
	tpc.ChildId AS ChildId,
    COALESCE (topParentPocket.Drawer, topParentCompartment.CompartmentNumber) AS Drawer,
    pmt.PartNumber AS ParentPartNumber,
    pmt.Description AS ParentDescription,
    pt.CustomerID AS ParentCustomerID,
    pt.SerialNumber AS ParentSerialNumber,
    pt.ID AS ParentToolID,
    pt.User01 AS ParentUser01New,
    pt.User02 AS ParentUser02New,
    ptag.tag AS ParentTag,
    lg.Name AS ParentLocation,
    
    pmt.PartNumber AS GroupByParentToolPartNumber,
    pmt.Description AS GroupByParentToolDescription,
    pt.CustomerID AS GroupByParentToolCustomerID,
    pt.SerialNumber AS GroupByParentSerialNumber,
    pt.ID AS GroupByParentToolID,
    pt.User01 AS GroupByParentUser01,
    pt.User02 AS GroupByParentUser02,
    ptag.tag AS GroupByParentTag,
    lg.Name AS GroupByParentChildLocation
FROM ToolsParentChild AS tpc
INNER JOIN Tools as pt ON tpc.ParentId = pt.ID
INNER JOIN MasterTools AS pmt ON pt.MasterToolID = pmt.ID
LEFT JOIN Tags as ptag ON pt.ID = ptag.ToolID
LEFT JOIN LocationGenerics as lg ON tpc.LocationGenericsID = lg.ID
LEFT JOIN Tools as topParent ON tpc.TopParentID = topParent.ID
LEFT JOIN Pockets as topParentPocket ON topParentPocket.ID = topParent.PocketID
LEFT JOIN Compartments as topParentCompartment ON topParentCompartment.ToolID = topParent.ID
";
    }
}
