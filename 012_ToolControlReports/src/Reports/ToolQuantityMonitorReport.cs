/*
 * Finds tool quantity monitors whose stocked quantity has fallen to a threshold, in a restock
 * variant that compares with the monitor's minimum and a reorder variant that compares with its
 * reorder point. The joins compute, for each monitor row, the summed quantity of active tools of
 * the same master tool homed in the monitor's location subtree; the where list then compares that
 * sum with the chosen threshold. One flag, fixed by each subclass constructor, selects the
 * description, the report type and the comparison. The join text and the where list each add their
 * own parameter for the requester's current location.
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

namespace ToolControlReports.Reports
{
    public abstract class AbstractToolQuantityMonitorReport : AbstractReport
    {
        #region Fields
        /// <summary>
        /// True for the reorder variant, false for restock; set only in the constructor and read by
        /// Description, ReportType and BuildWhereList.
        /// </summary>
        private readonly bool mIsTargetReorder;
        #endregion Fields

        #region Constructors
        /// <param name="rootNode">If not null the rootNode will be used instead of building the root node below</param>
        protected AbstractToolQuantityMonitorReport(WcfReportRequestData request, bool targetReorder, ReportTreeNode rootNode, bool showRestockMin = false, bool showReorderPoint = false, bool enableUiFeatures = true)
            : base(request)
        {
            mIsTargetReorder = targetReorder;

            // The description is assigned before the rootNode check, so a report built on a
            // supplied tree still gets the right text.
            Description = mIsTargetReorder
                        ? GUIStrings.ToolQuantityMonitorReorderReportDesc
                        : GUIStrings.ToolQuantityMonitorRestockReportDesc;

            //If we already have a rootnode then it was passed in via the contstructor and we should just use that.
            //otherwise we should build the rootnode here.
            if (rootNode != null)
            {
                // With a supplied tree none of the default columns are added, so showRestockMin,
                // showReorderPoint and enableUiFeatures have no effect here.
                RootNode = rootNode;
                return;
            }

            // The units column sits beside the quantities, so the master tool branch leaves it out.
            var masterToolNode = new MasterToolNode(RootNode, true, request, null, enableUiFeatures);
            masterToolNode.RemoveNodeHeaders(new List<ReportHeadersEnum> { ReportHeadersEnum.Units });

            // On-hand quantity and units are visible by default; the restock and reorder columns
            // follow the flags passed in by each subclass.
            RootNode.Children.AddRange(new List<ReportTreeNode>
            {
                masterToolNode,
                new ToolLocationNode(RootNode, false, null),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolQtyMonitorQty, true, 0.75f, new ReportFloatFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolQtyMonitorMinimum, showRestockMin, 0.75f, new ReportFloatFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolQtyMonitorMaximum, false, 0.75f, new ReportFloatFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolQtyMonitorReorderPoint, showReorderPoint, 0.75f, new ReportFloatFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ToolQtyMonitorReorderQty, false, 0.75f, new ReportFloatFilter()),
                new ReportTreeNode(RootNode, ReportHeadersEnum.Units, true, 0.5f, new ReportStringFilter()),
            });
        }
        #endregion Constructors

        #region Properties
        public override ReportTypes ReportType => mIsTargetReorder
            ? ReportTypes.ToolQuantityMonitorReOrder
            : ReportTypes.ToolQuantityMonitorRestock;
        #endregion Properties

        #region AbstractReport Overrides
        /// <summary>
        /// The alias tqm is what the join text and the where conditions refer to.
        /// </summary>
        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            return "ToolQuantityMonitors tqm";
        }

        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // The name differs from the one BuildWhereList adds, so both parameters can sit in the
            // same list without a duplicate name.
            var locationIdParameter = "@join_currentlocationid";

            parameters.Add(DalFactory.GetDbParameter(locationIdParameter, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            // Only the parameter name is interpolated; the location id itself reaches the server
            // through the parameter. COALESCE turns "no matching tools" into 0, so a monitor with
            // minimum 5 and no active tools still shows in the restock report (0 < 5). In ln,
            // STUFF strips the leading '/' from the ancestor names, which are ordered by Depth
            // descending, so "/A/B/C" becomes "A/B/C", and loc.Name is the fallback when no path
            // is built.
            var query = $@" 
CROSS APPLY
(
	SELECT 
		COALESCE(SUM(t.Quantity),0) AS Quantity
	FROM Tools AS t
	WHERE
        t.MasterToolID = tqm.MasterToolID AND
        t.Deactivated = 0 AND
		t.HomeLocationID IN
		(
			Select Descendant
			FROM LocationsClosure tree
			WHERE tree.Ancestor = tqm.LocationID
		)
) tqm_q

INNER JOIN
(
	SELECT tree.Descendant as ID,
	COALESCE(STUFF((	SELECT '/' + aLoc.Name
						FROM LocationsClosure as aTree
							INNER JOIN Locations as aLoc on aLoc.ID = aTree.Ancestor
						WHERE tree.Descendant = aTree.Descendant
						ORDER BY aTree.Depth DESC
						FOR XML PATH('')), 1, 1, ''), loc.Name) as thePath
	FROM Locations as loc
		INNER JOIN LocationsClosure as tree on tree.Descendant = loc.ID
	WHERE tree.Ancestor = {locationIdParameter}
	GROUP BY tree.Descendant, loc.Name
) AS ln ON ln.ID = tqm.LocationId

INNER JOIN MasterTools mt ON mt.ID = tqm.MasterToolID
INNER JOIN Locations tl ON tl.ID = tqm.LocationID
LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
LEFT JOIN Verifications AS vr ON mt.ReturnVerify = vr.ID
LEFT JOIN Verifications AS vi ON mt.IssueVerify = vi.ID
LEFT JOIN Tags as mastertag ON mt.ID = mastertag.MasterToolID
";
            return query;
        }

        /// <summary>
        /// The first condition repeats the current-location subtree test. The two comparisons
        /// differ at the boundary: with ReorderPoint 10 and quantity 10 the row is kept, while with
        /// Minimum 10 and quantity 10 it is dropped.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            var locationIdParameter = "@where_currentlocationid";

            parameters.Add(DalFactory.GetDbParameter(locationIdParameter, System.Data.SqlDbType.Int, mRequest.CurrentLocationId));

            return new List<string>
            {
                $@"
                      tqm.LocationID IN
                      (
                        Select Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = {locationIdParameter}
                      )",
                mIsTargetReorder
                    ? "tqm.ReorderPoint >= tqm_q.Quantity"
                    : "tqm.Minimum > tqm_q.Quantity"
             }.Concat(base.BuildWhereList(headers, parameters));
        }
        #endregion AbstractReport Overrides
    }

    public class ToolQuantityMonitorReorderReport : AbstractToolQuantityMonitorReport
    {
        #region Constructors
        /// <summary>
        /// Reorder variant: the flag is true and only the reorder point column is turned on among
        /// the thresholds.
        /// </summary>
        public ToolQuantityMonitorReorderReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request, true, rootNode, false, true, enableUiFeatures) { }
        #endregion Constructors
    }

    public class ToolQuantityMonitorRestockReport : AbstractToolQuantityMonitorReport
    {
        #region Constructors
        /// <summary>
        /// Restock variant: the flag is false and only the minimum column is turned on among the
        /// thresholds.
        /// </summary>
        public ToolQuantityMonitorRestockReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request, false, rootNode, true, false, enableUiFeatures) { }
        #endregion Constructors
    }
}
