/*
 * Reports devices under the request's current location, with optional per-device counts for
 * alerts, issued tools, issued users and tools managed out of the box. When any count column is in
 * the tree, data retrieval runs inside BasicIssuedToolTempDb.ExecuteAction, and the object it
 * supplies is held in mIssuedToolTempDb while the data callback runs. The join builder reads that
 * field to add LEFT JOINs against its count subqueries. Outside that window the field is null and
 * no count joins are emitted, so the count columns depend on the wrapper running first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Database;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports {
   class DeviceReport : AbstractReport {

      /// <summary>
      /// This field is set only while the getData callback in GetReportDataWrapper runs, and is
      /// null otherwise. GetQueryTableJoinsClause checks it before it emits count joins.
      /// </summary>
      Database.Update.BasicIssuedToolTempDb mIssuedToolTempDb;

      /// <summary>
      /// A supplied tree is reused unchanged. Otherwise a default device-location node plus count,
      /// location-ID and deactivated columns are built and assigned as RootNode's children in one
      /// step.
      /// </summary>
      public DeviceReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request) {
         Description = GUIStrings.DeviceReportDescription;
         if(rootNode != null) {
            RootNode = rootNode;
            return;
         }

         var childList = new List<ReportTreeNode> {

            new DeviceLocationNode(RootNode, true, null, request, enableUiFeatures, false, true)
         };

         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceAlertsCount, false, 1.0f, new ReportIntFilter(), true));
         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceIssuedToolCount, false, 1.0f, new ReportIntFilter(), true));
         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceIssuedUserCount, false, 1.0f, new ReportIntFilter(), true));
         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceToolManagedOutOfBoxCount, false, 1.0f, new ReportIntFilter(), true));
         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceLocationID, false, 1.25f, null, true, default(bool?), false));
         childList.Add(new ReportTreeNode(RootNode, ReportHeadersEnum.DeviceDeactivated, false, 1.0f, null, true, default(bool?), true, default(bool?), default(bool?), null, false, false, true));

         BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
            RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
         });

      }

      public override ReportTypes ReportType => ReportTypes.Device;

      protected override void GetReportDataWrapper(DbConnection dbConnection, Action getData) {

         // These are the same four headers that GetStateCountsJoinClauses tests, so the temporary
         // data is set up only when some count join could be produced.
         if(RootNode.ContainsHeader(ReportHeadersEnum.DeviceIssuedToolCount)
            || RootNode.ContainsHeader(ReportHeadersEnum.DeviceIssuedUserCount)
            || RootNode.ContainsHeader(ReportHeadersEnum.DeviceAlertsCount)
            || RootNode.ContainsHeader(ReportHeadersEnum.DeviceToolManagedOutOfBoxCount)) {

            // The field is assigned before getData and cleared after it, so join generation inside
            // getData can see the object. For example, with only DeviceAlertsCount selected, the
            // query gets the two alert joins.
            Database.Update.BasicIssuedToolTempDb.ExecuteAction(dbConnection, mRequest.CurrentLocationId, (issuedToolDb) => {
               mIssuedToolTempDb = issuedToolDb;
               getData();
               mIssuedToolTempDb = null;
            });

            // Returning here stops getData from running a second time outside the wrapper.
            return;
         }

         // With no count column selected, data is fetched directly and mIssuedToolTempDb stays
         // null.
         getData();
      }

      protected override string GetQueryFromClause(List<DbParameter> parameters) {
         return "Devices AS d";
      }

      protected override string GetQueryTableJoinsClause(List<DbParameter> parameters) {

         // Builds only the LEFT JOINs for the selected count headers, with each subquery matched
         // on InventoryLocationID. It returns an empty string when mIssuedToolTempDb is null.
         string GetStateCountsJoinClauses() {
            var stateCountsJoinClauses = new StringBuilder();

            if(mIssuedToolTempDb != null) {
               // Tool and user counts share one subquery, so selecting either or both adds a
               // single join.
               if(RootNode.ContainsHeader(ReportHeadersEnum.DeviceIssuedToolCount) || RootNode.ContainsHeader(ReportHeadersEnum.DeviceIssuedUserCount)) {
                  stateCountsJoinClauses.AppendLine($@"
                            LEFT JOIN ({mIssuedToolTempDb.DeviceIssuedCountQuery()}) AS dst_issuedQuery 
                                ON dst_issuedQuery.InventoryLocationID = d.InventoryLocationID
                            ");
               }

               if(RootNode.ContainsHeader(ReportHeadersEnum.DeviceAlertsCount)) {
                  // Alert counts need two subqueries, one for alerts and one for drop-off alerts,
                  // joined under separate aliases.
                  stateCountsJoinClauses.AppendLine($@"
                            LEFT JOIN ({mIssuedToolTempDb.DeviceAlertsToolCountQuery()}) AS dst_alertsCount
                                ON dst_alertsCount.InventoryLocationID = d.InventoryLocationID
                            LEFT JOIN ({mIssuedToolTempDb.DeviceDropOffAlertsToolCountQuery()}) AS dst_dropOffAlertsToolCount
                                ON dst_dropOffAlertsToolCount.InventoryLocationID = d.InventoryLocationID
                            ");
               }

               if(RootNode.ContainsHeader(ReportHeadersEnum.DeviceToolManagedOutOfBoxCount)) {
                  stateCountsJoinClauses.AppendLine($@"
                            LEFT JOIN ({mIssuedToolTempDb.DeviceOutOfBoxToolQuery()}) AS dst_outofBoxQuery
                                ON dst_outofBoxQuery.InventoryLocationID = d.InventoryLocationID
                            ");
               }
            }

            return stateCountsJoinClauses.ToString();
         }

         // The left joins keep devices that have no contact, no count rows or no status rows. The
         // closure join is what the location condition in BuildWhereList filters on.
         return $@"
                INNER JOIN Locations AS stl ON d.InventoryLocationID = stl.ID
                INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID

                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID

                {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}

                {GetStateCountsJoinClauses()}

                {ToolInventoryReport.GetToolStatusesJoinClause(RootNode, "d.ToolID")}
                ";

      }

      protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters) {
         const string currentLocationIdParameter = "@where_currentlocationid";
         // This is the same location filter as in the maintenance report: devices whose inventory
         // location descends from the current location, at active locations, followed by the base
         // conditions.
         parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameter, SqlDbType.Int, mRequest.CurrentLocationId));

         return new List<string> {
                $"tree.Ancestor = {currentLocationIdParameter}",
                $"stl.Deactivated = 0"
            }.Concat(base.BuildWhereList(headers, parameters));
      }

   }
}
