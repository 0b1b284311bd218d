/*
 * Produces one usage total per master tool, covering each master tool that has non-deactivated
 * tools homed under the requester's current location. For each, it counts tool-issued events and
 * sums their quantities. The event time column does not filter the outer query: its SQL is spliced
 * into the LEFT JOIN onto the event log inside a grouped subquery. BuildWhereList strips that
 * header from the normal conditions so it is not applied a second time. The overrides supply the
 * FROM text, joins, WHERE list and ordering that the base report builds on.
 */
namespace ToolControlReports.Reports
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using ToolControlReports.Nodes;
    using ToolControlSystem.Enums;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public class ToolUsageReport : AbstractReport
    {
        public override ReportTypes ReportType { get; } = ReportTypes.ToolUsage;

        /// <summary>
        /// A saved tree is adopted as is, and no EventTime check happens here.
        /// GetQueryTableJoinsClause later needs an EventTime child at the top level, because First
        /// throws InvalidOperationException when none exists.
        /// </summary>
        public ToolUsageReport(
            WcfReportRequestData request,
            ReportTreeNode rootNode,
            bool enableUiFeatures)
            : base(request)
        {
            Description = GUIStrings.ToolUsageDescription;
            if (rootNode != null)
            {
                RootNode = rootNode;
            }
            else
            {
                // Default column tree used when no saved tree is supplied; the event time node is
                // applied only inside the join, not as a normal column filter, and is no column of the
                // rows, which are totals.
                RootNode.Children.AddRange(
                    new List<ReportTreeNode>
                        {
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.EventTime,
                                true,
                                1.6f,
                                new ReportDateTimeFilter(false, true) { ReportInterval = 1, Days = 7.ToString() },
                                false,
                                null,
                                false,
                                null,
                                true,
                                null,
                                false,
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.PartNumber,
                                true,
                                1f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.Description,
                                true,
                                2f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.UsageQuantity,
                                true,
                                1f,
                                new ReportFloatFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.Units,
                                true,
                                1f,
                                new ReportStringFilter(),
                                true),
                            new ReportTreeNode(
                                RootNode,
                                ReportHeadersEnum.TimesIssued,
                                true,
                                1f,
                                new ReportIntFilter(),
                                true)
                        });
            }
        } 

        protected override string GetQueryFromClause(List<DbParameter> c)
        {
            return "MasterTools AS mt";
        }

        /// <summary>
        /// Pulls the SQL text of the EventTime filter directly and puts it in the ON clause of the
        /// event log join instead of the WHERE, so a tool with no issued events in range still
        /// keeps a row. Example: issue events with quantities 2, 1 and 5 inside the range give
        /// IssuedCount 3 and Quantity 8. A tool with none in range gives 0 and 0 instead of
        /// disappearing.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            // @formatter:off
            var filter = this.RootNode.Children.First(x => x.ColumnHeader == ReportHeadersEnum.EventTime)
                .GetSqlFilterStringDirectly(ColumnStrings) ?? string.Empty;
            // @formatter:on
            if (!string.IsNullOrEmpty(filter))
            {
                // The filter follows the existing ON conditions, so it needs a leading AND. An
                // empty filter adds nothing and leaves every issued event of the tool counted.
                filter = "AND " + filter;
            }

            var locationParamName = "@" + "join_currentlocationid";
            // The location id is bound as an Int parameter, and the subquery keeps only tools
            // whose home LocationsClosure lists as a descendant of it. The INNER JOIN on cnt then
            // drops master tools with no such tool.
            parameters.Add(Database.DalFactory.GetDbParameter(locationParamName, SqlDbType.Int, this.mRequest.CurrentLocationId));
            // @formatter:off
            return $@" 
                            LEFT JOIN Units AS u ON mt.IssueUnit = u.ID
                            LEFT JOIN CustomText AS ct ON u.CustomTextID = ct.ID
                            INNER JOIN 
                            (
                                SELECT
	                                mt.ID,
	                                COUNT(CASE WHEN el.ActionId IS NOT NULL THEN 1 END) AS IssuedCount,
	                                SUM(CASE WHEN el.ActionId IS NOT NULL THEN el.Quantity ELSE 0 END) AS Quantity
	                            FROM Tools AS T
		                            LEFT JOIN EventLog AS el ON el.ActionId = {(int)LogActions.ToolIssued} AND el.ToolId = t.ID {filter}
		                            INNER JOIN MasterTools as mt ON t.MasterToolID = mt.ID
	                            WHERE T.Deactivated = '0' AND
	                            T.HomeLocationID IN
	                            (
		                            Select Descendant
		                            FROM LocationsClosure tree
		                            WHERE tree.Ancestor = {locationParamName}
	                            )
	                            GROUP BY mt.ID
	                        ) As cnt ON cnt.ID = mt.ID                        
                        ";
            // @formatter:on
        }

        /// <summary>
        /// EventTime is removed here because its condition is already in the join; leaving it in
        /// would also filter the outer query.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            // Matching by header name keeps every other column's condition in the outer WHERE.
            var newHeaders = headers.Where(x => x.Name != ReportHeadersEnum.EventTime).ToList();
            return base.BuildWhereList(newHeaders, parameters);
        }

        protected override IEnumerable<string> BuildOrderByList()
        {
            // Master tools issued least often come first, with ties broken by part number in
            // descending order.
            return new List<string> { "cnt.IssuedCount ASC", "mt.PartNumber DESC" };
        }
    }
}
