/*
 * Builds a diagnostic report over the Locations table that shows each location next to its
 * immediate parent. The constructor either adopts a supplied column tree or builds a default
 * column set, which it attaches to the base class's root node through the UI-thread helper. The
 * base report assembles the SQL from these overrides: the FROM clause, a closure-table join at
 * depth 1 for the parent, and a WHERE list that depends on whether the deactivated column is
 * selected. The static factory creates the report through the base diagnostic factory at the root
 * location, then narrows the location-type column to the requested types.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database;
using Reports;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports
{
    public class LocationsDiagnosticReport : AbstractReport
    {
        public LocationsDiagnosticReport(
            WcfReportRequestData request,
            ReportTreeNode rootNode,
            bool enableUiFeatures,
            bool includeDeactivated = false) : base(request)
        {
            Description = GUIStrings.LocationsDiagnosticsReportDescription;

            // A supplied root node replaces the default one, and the default column list below is
            // never built, so an existing tree keeps its own columns and filters.
            if (rootNode != null)
            {
                RootNode = rootNode;
                return;
            }

            // Every default column is parented to the base class's RootNode. The deactivated
            // column receives includeDeactivated where the other columns pass true, which links
            // the constructor argument to the column check in BuildWhereList.
            List<ReportTreeNode> childList =
            [
                new(RootNode, ReportHeadersEnum.LocationId,           true, 1.0F, new ReportIntFilter()),
                new(RootNode, ReportHeadersEnum.LocationType,         true, 1.0F, new ReportListFilter(ReportHeadersEnum.LocationType, request, enableUiFeatures), true,
                    null, true, null, null, new LocationTypesReportDataConverter()),
                new(RootNode, ReportHeadersEnum.LocationName,         true, 1.0F, new ReportStringFilter()),
                new(RootNode, ReportHeadersEnum.LocationCustomerId,     true, 1.0F, new ReportStringFilter()),
                new(RootNode, ReportHeadersEnum.ParentLocationName,   true, 1.0F, new ReportStringFilter()),
                new(RootNode, ReportHeadersEnum.ParentLocationId, true, 1.0F, new ReportIntFilter()),
                new(RootNode, ReportHeadersEnum.LocationNotes,   true, 1.0F, new ReportStringFilter()),
                new(RootNode, ReportHeadersEnum.ParentLocationCustomerId,     true, 1.0F, new ReportStringFilter()),
                new(RootNode, ReportHeadersEnum.LocationDeactivated,  includeDeactivated, 1.0F, null, true, null, false),
            ];

            // The complete child list is built first and then assigned in a single step through
            // the UI-thread helper, rather than adding nodes one at a time.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
            });
        }

        public override ReportTypes ReportType => ReportTypes.LocationsDiagnostics;

        protected override string GetQueryFromClause(List<DbParameter> parameters) => "Locations AS loc";

        /// <summary>
        /// A closure row with Depth = 1 links a location to its direct ancestor only. The LEFT
        /// JOINs keep locations that have no such row, and their parent columns come back null.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters) =>
            @"
                LEFT JOIN LocationsClosure lc ON lc.Descendant = loc.ID AND lc.Depth = 1
                LEFT JOIN Locations loc_prt ON lc.Ancestor = loc_prt.ID
            ";

        /// <summary>
        /// Deactivated locations are excluded unless the deactivated column is selected. If the
        /// header node is missing, the null check treats the column as not selected, so
        /// "loc.Deactivated = 0" is prepended to the base conditions.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            ReportTreeNode? node = RootNode.GetHeaderNode(ReportHeadersEnum.LocationDeactivated);
            if (node?.ColumnSelected ?? false)
                return base.BuildWhereList(headers, parameters);

            return new List<string>
            {
                "loc.Deactivated = 0",
            }.Concat(base.BuildWhereList(headers, parameters));
        }

        /// <summary>
        /// A null list leaves the report unchanged. Otherwise the location-type column is selected,
        /// and each list item whose Id matches the integer value of a requested type is toggled.
        /// For example, types with values 2 and 5 toggle only the items with Id 2 and 5. An empty
        /// list still selects the column but never sets FilterSelected.
        /// </summary>
        public void AddLocationTypeFilter(List<LocationTypes> includedTypes)
        {
            if (includedTypes == null)
                return;

            ReportTreeNode? locTypeNode = RootNode.GetHeaderNode(ReportHeadersEnum.LocationType);
            if (locTypeNode == null)
            {
                Log.Write(Log.Type.Debug, "LocationType node unexpectedly missing");
                return;
            }

            if (locTypeNode.FilterInfo is ReportListFilter stFilter)
            {
                locTypeNode.ColumnSelected = true;
                List<int> includedTypeIds = includedTypes.Cast<int>().ToList();

                // If the filter's source collection is not a List<ReportFilterItem>, the loop runs
                // over an empty list and no item is toggled. All matches are collected into a list
                // before any toggling starts.
                foreach (ReportFilterItem type in (stFilter.ListItems.SourceCollection as List<ReportFilterItem>)?.Where(item => includedTypeIds.Contains(item.Id)).ToList() ?? new List<ReportFilterItem>(0))
                {
                    stFilter.ToggleItem(type, false);
                    locTypeNode.FilterSelected = true;
                }
            }
        }

        /// <summary>
        /// A custom constructor is passed to the base factory only when includeDeactivated is true.
        /// It builds the report with UI features on and the deactivated column included; otherwise
        /// the override is null. The type check ensures the location-type filter is applied only to
        /// an instance of this class.
        /// </summary>
        public static AbstractReport CreateDiagnosticReport(
            System.Data.Common.DbConnectionStringBuilder dbConnectionString,
            List<LocationTypes> includedLocationTypes = null,
            bool includeDeactivated = false)
        {
            Func<WcfReportRequestData, AbstractReport> createFunc = 
                includeDeactivated ? (request) => new LocationsDiagnosticReport(request, null, true, true) : null;

            AbstractReport report = CreateDiagnosticReport(ReportTypes.LocationsDiagnostics, dbConnectionString, ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID,
                out _, createReportOverride: createFunc);

            if (report is LocationsDiagnosticReport locReport)
                locReport.AddLocationTypeFilter(includedLocationTypes);

            return report;
        }
    }
}
