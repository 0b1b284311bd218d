/*
 * Lists devices with the maintenance records of their tools. Only devices whose inventory location
 * falls under the request's current location, at an active location, are included. The constructor
 * either adopts a supplied column tree or builds a default one with device-location and
 * maintenance nodes. The overrides return the FROM, JOIN and WHERE fragments of the SQL query, and
 * the location filter is passed as a parameter.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Database;
using ToolControlOperations;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Reports {
   public class DeviceMaintenanceReport : AbstractReport {

      public override ReportTypes ReportType { get; } = ReportTypes.DeviceMaintenance;
      /// <summary>
      /// A supplied tree is kept as it is, and no default columns are added to it.
      /// </summary>
      public DeviceMaintenanceReport(WcfReportRequestData request, ReportTreeNode rootNode, bool enableUiFeatures) : base(request) {
         Description = GUIStrings.DeviceMaintenanceDescription;
         if(rootNode != null) {
            RootNode = rootNode;
            return;
         }

         // The default nodes take RootNode's current value as their parent before they are
         // attached to it as its children.
         var childList = new List<ReportTreeNode> {
            new DeviceLocationNode(RootNode, true, null, request, enableUiFeatures, true, false),
            new MaintenanceNode(RootNode, true, null, request, enableUiFeatures)
            {
               IsExpanded = true
            },

         };

         BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
            RootNode.Children = new ObservableCollectionRange<ReportTreeNode>(childList);
         });
      }

      protected override string GetQueryFromClause(List<DbParameter> c) {
         return "Devices d";
      }

      protected override string GetQueryTableJoinsClause(List<DbParameter> c) {
         // The inner joins through ToolMaintenance, MasterMaintenance, MaintenanceTypes and
         // CustomText drop devices whose tool has no maintenance record, and yield one row per
         // maintenance record. The contact and employee joins are left joins, so devices at
         // locations without contacts still appear.
         return $@" 
                INNER JOIN Locations stl ON stl.ID = d.InventoryLocationID
                INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID
                INNER JOIN ToolMaintenance tm ON tm.ToolID = d.ToolID
                INNER JOIN MasterMaintenance mm ON mm.ID = tm.MasterMaintenanceID
                INNER JOIN MaintenanceTypes mTypes ON mTypes.ID = mm.MaintenanceTypeID
                INNER JOIN CustomText ct ON ct.ID = mTypes.CustomTextID
                LEFT JOIN LocationsContacts AS lc ON d.InventoryLocationID = lc.LocationID
                LEFT JOIN Employees AS re ON lc.EmployeeID = re.ID
                {ToolInventoryReport.GetDeviceParentJoinClause(RootNode)}
            ";
      }

      protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters) {
         const string currentLocationIdParameter = "@where_currentlocationid";
         // The current location ID goes into the shared parameter list, so the query text only
         // names the parameter. Matching it to tree.Ancestor keeps rows whose inventory location
         // is recorded as a descendant of that location in LocationsClosure.
         parameters.Add(DalFactory.GetDbParameter(currentLocationIdParameter, SqlDbType.Int, mRequest.CurrentLocationId));

         // These two conditions come before whatever the base implementation returns for the
         // selected headers.
         return new List<string> {
                $"tree.Ancestor = {currentLocationIdParameter}",
                $"stl.Deactivated = 0"
            }.Concat(base.BuildWhereList(headers, parameters));
      }
   }
}
