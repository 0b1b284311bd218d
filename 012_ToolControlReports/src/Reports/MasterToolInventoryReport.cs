/*
 * Lists active master tools together with quantities summed over the tools whose home location
 * lies under the request's current location. When a column tree is supplied, the constructor
 * gathers any legacy master tool columns into a single MasterToolNode placed first. When none is
 * supplied, it adds a default master tool node and a quantity node. The join clause registers the
 * current location as a parameter and computes total, available and issued quantities in nested
 * subqueries. The WHERE list drops deactivated master tools before the base conditions are added.
 */
using Common;
using Database;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlOperations;
using ToolControlReports;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System.Data.Common;
using Reports;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class MasterToolInventoryReport : AbstractReport
    {
        public override ReportTypes ReportType { get; } = ReportTypes.MasterToolInventory;

        public MasterToolInventoryReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request)
        {
            Description = GUIStrings.ToolInventoryDescription;

            if (rootNode != null)
            {
                // The legacy columns are collected before the collection is changed, so removing
                // them later does not disturb this query.
                List<ReportTreeNode> legacyCols = rootNode.Children.Where(c => MasterToolNode.IsLegacyMasterToolColumn(c.ColumnHeader)).ToList();
                
                if (legacyCols.Count > 0)
                {
                    // Build and insert the master tool node if legacy master tool columns are found.
                    MasterToolNode masterToolNode = new(legacyCols, rootNode, true, request, null);
                    // The removals and the insert at index 0 run inside a single ModifyCollection
                    // call, and the new node receives the removed columns as its input.
                    rootNode.Children.ModifyCollection(items =>
                    {
                        legacyCols.ForEach(c => items.Remove(c));
                        items.Insert(0, masterToolNode);
                    });
                }

                RootNode = rootNode;
                return;
            }

            // Without a supplied tree, the two default nodes are appended to the base root node's
            // existing children.
            RootNode.Children.AddRange(new List<ReportTreeNode>
            {
                new MasterToolNode(RootNode, true, request, null, enableUiFeatures),
                new MasterToolQuantityNode(RootNode, true, null)
            });
        }

        protected override string GetQueryFromClause(List<DbParameter> parameters) => "MasterTools AS mt";

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // The parameter name appears in the SQL text and its value is carried in the
            // parameters list, so the two must stay identical.
            string currentlocationIdParamName = "@join_currentlocationid";
            parameters.Add(DalFactory.GetDbParameter(currentlocationIdParamName, SqlDbType.Int, mRequest.CurrentLocationId));
            // For each tool, the itq subquery counts issued quantity against availability unless
            // its highest IssueBehavior equals ReturnableConsumable. For example, a tool with
            // Quantity 10 and 3 issued normally yields Available 7 and Issued 3. Under
            // ReturnableConsumable it yields Available 10 and Issued 3. A tool with no issued rows
            // falls through COALESCE to Available equal to Quantity and Issued 0. Only active
            // tools homed in descendants of the current location are summed, and master tools
            // without such tools get null quantities.
            return $@" 
                            LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
                            LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
                            LEFT JOIN Verifications AS vr ON mt.ReturnVerify = vr.ID
                            LEFT JOIN Verifications AS vi ON mt.IssueVerify = vi.ID
                            LEFT JOIN Tags as mastertag ON mt.ID = mastertag.MasterToolID
                            LEFT JOIN 
                            (
                                SELECT 
                                    t.MasterToolID,
                                    SUM(t.Quantity) AS TotalQuantity,
                                    SUM(COALESCE(t.Quantity - itq.AffectedIssuedQuantity, t.Quantity)) AS AvailableQuantity,
                                    SUM(COALESCE(itq.TotalIssuedQuantity, 0)) AS TotalIssuedQuantity
                                FROM Tools AS t
                                    LEFT JOIN
                                    (
                                        SELECT 
                                            ToolID,
                                            CASE WHEN MAX(IssueBehavior) = {(int)IssueBehavior.ReturnableConsumable} THEN 0 ELSE SUM(Quantity) END AS AffectedIssuedQuantity,
                                            SUM(Quantity) AS TotalIssuedQuantity
                                        FROM IssuedTools
                                        GROUP BY ToolID
                                    ) AS itq ON t.ID = itq.ToolID
                                WHERE
                                    t.Deactivated = 0 AND
                                    t.HomeLocationID IN
                                    (
                                      Select Descendant
          
                                       FROM LocationsClosure tree
                                       WHERE tree.Ancestor = {currentlocationIdParamName}
                                    )
                                GROUP BY t.MasterToolID
                            ) as qty ON mt.ID = qty.MasterToolID
                        ";
        }

        /// <summary>
        /// The fixed condition comes first, and the base class's header-derived conditions are
        /// appended after it.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // Restrict to non-deactivated Master Tools.
            return new List<string>()
            {
                "mt.Deactivated = 0",
            }.Concat(base.BuildWhereList(headers, parameters));
        }
    }
}
