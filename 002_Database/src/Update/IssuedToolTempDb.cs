/*
 * Computes dashboard figures from temporary tables of issued and out-of-box tools that
 * BasicIssuedToolTempDb prepares in a filtered and a system-wide form. Callers never construct
 * this class directly. The static ExecuteAction asks BasicIssuedToolTempDb to set up the
 * connection for a location, then hands the caller a wrapper bound to that same connection.
 * Summary totals, top-N bar charts and per-device or per-work-location status lists are read from
 * those tables, joined to Tools, ToolStatus, StatusTypes, Locations and Devices.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.DisplayClasses;
using ToolControlSystem.Enums;

namespace Database.Update
{
    public class IssuedToolTempDb
    {
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Supplies the temp table names and the SQL fragments reused in the device status query.
        /// </summary>
        private readonly BasicIssuedToolTempDb mBasicIssuedToolTempDb;

        /// <summary>
        /// The wrapper is created inside BasicIssuedToolTempDb's callback, so it shares that
        /// callback's connection and exists only for the duration of theAction.
        /// </summary>
        public static void ExecuteAction(DbConnectionStringBuilder dbConnectionString, int filterLocationId, Action<DbConnection, IssuedToolTempDb> theAction)
        {
            BasicIssuedToolTempDb.ExecuteAction(dbConnectionString, filterLocationId, (dbConnection, basicIssuedToolTempDb) =>
            {
                theAction.Invoke(dbConnection, new IssuedToolTempDb(dbConnection, basicIssuedToolTempDb));
            });
        }

        /// <summary>
        /// Private, so ExecuteAction is the only way to get an instance. The engine check throws
        /// before any field is set, because the SQL here uses SQLite forms such as IFNULL.
        /// </summary>
        private IssuedToolTempDb(DbConnection dbConnection, BasicIssuedToolTempDb basicIssuedToolTempDb)
        {
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLite)
            {
                throw new NotSupportedException("This module only supports SQLITE DAL");
            }

            mDbConnection = dbConnection;
            mBasicIssuedToolTempDb = basicIssuedToolTempDb;
        }

        /// <summary>
        /// Reads the filtered table pair, built for the filterLocationId given to ExecuteAction;
        /// the total variant below runs the same code on the system-wide pair.
        /// </summary>
        public SystemStatusDataDisplay GetFilteredSystemStatusDisplay()
        {
            return GetSystemStatusDataDisplay(mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.OUTOFBOX_FILTERED_TEMP_TABLE_NAME);
        }

        public SystemStatusDataDisplay GetTotalSystemStatusDisplay()
        {
            return GetSystemStatusDataDisplay(mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.OUTOFBOX_SYSTEM_TEMP_TABLE_NAME);
        }

        /// <summary>
        /// Runs three separate queries against the named tables and fills one display object. On
        /// empty tables the results are zero: IFNULL turns a null SUM into 0, and COUNT(DISTINCT
        /// ...) gives 0.
        /// </summary>
        private SystemStatusDataDisplay GetSystemStatusDataDisplay(string targetTableName, string outOfBoxTableName)
        {
            var systemStatusDataDisplay = new SystemStatusDataDisplay();

            using (var command = DalFactory.GetDbCommand(@"
SELECT
   IFNULL(SUM(Quantity), 0)
  ,COUNT(DISTINCT EmployeeID)
  ,COUNT(DISTINCT DeviceLocationID)
FROM " + targetTableName + @"
", mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        systemStatusDataDisplay.ToolsIssued = Convert.ToInt32(reader[0]);
                        systemStatusDataDisplay.UsersWithIssued = Convert.ToInt32(reader[1]);
                        systemStatusDataDisplay.DevicesWithIssued = Convert.ToInt32(reader[2]);
                    }
                }
            }

            // DISTINCT on ToolID counts a tool once even if it holds several alert-raising
            // statuses; one tool with two such statuses adds 1, not 2.
            using (var command = DalFactory.GetDbCommand(@"
SELECT
  COUNT(DISTINCT fi.ToolID) FROM " + targetTableName + @" fi
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1
", mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        systemStatusDataDisplay.ToolsIssuedAlerts = Convert.ToInt32(reader[0]);
                    }
                }
            }

            // Only the quantity is read from the out-of-box table; its employee and device counts
            // are not collected.
            using (var command = DalFactory.GetDbCommand(@"
SELECT
   IFNULL(SUM(Quantity), 0)
FROM " + outOfBoxTableName + @"
", mDbConnection))
            {
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        systemStatusDataDisplay.ToolsIssuedManagedOutOfBox = Convert.ToInt32(reader[0]);
                    }
                }
            }

            return systemStatusDataDisplay;
        }


        public List<BarChartEntry> GetTopDevicesWithIssuedTools(int numEntriesToTake)
        {
            var query = string.Format(@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
SELECT id as id, SUM(qty) as Total FROM
(  SELECT
   DeviceLocationID AS id
  ,Quantity AS qty
FROM {0} it

UNION ALL

  SELECT
   LocationID AS id
  ,Quantity AS qty
FROM {1} it
WHERE LocationID IS NOT NULL
) tmp
GROUP BY id
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType != {2}
ORDER BY total DESC
", mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation);

            using (var command = DalFactory.GetDbCommand(DalFactory.SelectTop(query, "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));
                var retVal = new List<BarChartEntry>();

                using (var reader = command.ExecuteReader())
                {
                    // Rows arrive ordered by total descending, so the first row's total is the
                    // largest, and every entry receives it next to its own total. With totals 12,
                    // 7 and 3, each entry gets 12. With no rows nothing is added, and the initial
                    // 1 is never passed on.
                    var firstPass = false;
                    var largestVal = 1;
                    while (reader.Read())
                    {
                        if (!firstPass)
                        {
                            firstPass = true;
                            largestVal = Convert.ToInt32(reader[2]);
                        }
                        // Location entries pass the location ID twice, in the first and third
                        // positions.
                        retVal.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[0]), Convert.ToInt32(reader[2]), largestVal));
                    }

                }

                return retVal;
            }
        }

        /// <summary>
        /// Follows the same pattern as the device chart, but covers only work locations, summed by
        /// the LocationID of each filtered issued row.
        /// </summary>
        public List<BarChartEntry> GetTopWorkLocationsWithIssuedTools(int numEntriesToTake)
        {
            var query = string.Format(@"
   loc.Id
  ,loc.Name
  ,rankings.total
FROM (
  SELECT
   LocationID AS id
  ,SUM(Quantity) AS Total
FROM {0} it
GROUP BY LocationID
) as rankings
INNER JOIN Locations loc ON loc.Id = rankings.id AND loc.LocationType = {1}
ORDER BY total DESC
", mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation);

            using (var command = DalFactory.GetDbCommand(DalFactory.SelectTop(query, "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));
                var retVal = new List<BarChartEntry>();

                using (var reader = command.ExecuteReader())
                {
                    var firstPass = false;
                    var largestVal = 1;
                    while (reader.Read())
                    {
                        if (!firstPass)
                        {
                            firstPass = true;
                            largestVal = Convert.ToInt32(reader[2]);
                        }
                        retVal.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[0]), Convert.ToInt32(reader[2]), largestVal));
                    }

                }

                return retVal;
            }
        }

        /// <summary>
        /// Unlike the location charts, each row has four columns, so the total is at index 3, and
        /// the third position carries the employee's HomeLocationId.
        /// </summary>
        public List<BarChartEntry> GetTopEmployeesWithIssuedTools(int numEntriesToTake)
        {
            var query = @"
   e.Id
  ,e.DisplayName
  ,e.HomeLocationId
  ,rankings.total
FROM (
  SELECT
   EmployeeId AS id
  ,SUM(Quantity) AS Total
FROM " + mBasicIssuedToolTempDb.ISSUED_FILTERED_TEMP_TABLE_NAME + @" it
GROUP BY EmployeeID
) as rankings
INNER JOIN Employees e ON e.Id = rankings.id
ORDER BY total DESC
";

            using (var command = DalFactory.GetDbCommand(DalFactory.SelectTop(query, "@numEntries"), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@numEntries", SqlDbType.Int, numEntriesToTake));
                var retVal = new List<BarChartEntry>();

                using (var reader = command.ExecuteReader())
                {
                    var firstPass = false;
                    var largestVal = 1;
                    while (reader.Read())
                    {
                        if (!firstPass)
                        {
                            firstPass = true;
                            largestVal = Convert.ToInt32(reader[3]);
                        }
                        // Entries carry employee and issued-tools hot-link targets, which the
                        // location charts do not set.
                        retVal.Add(new BarChartEntry(Convert.ToInt32(reader[0]), Convert.ToString(reader[1]), Convert.ToInt32(reader[2]), Convert.ToInt32(reader[3]), largestVal, new List<HotLinkTargetTypes> { HotLinkTargetTypes.EmployeesTab, HotLinkTargetTypes.ToolStatesIssuedSubTabMgdOut }));
                    }

                }

                return retVal;
            }
        }

        /// <summary>
        /// Builds one row per device whose location is not deactivated and whose inventory location
        /// descends from filterLocationId in LocationsClosure. Issued, out-of-box, tool-alert and
        /// drop-off counts come from fragments supplied by BasicIssuedToolTempDb. The two inline
        /// subqueries count status rows on each device's own ToolID: managed-out statuses
        /// (HideIssuedTool = 1), and alert statuses on tools that hold no such hidden status.
        /// </summary>
        public List<DashboardStatusDisplay> GetDeviceStatusList(int filterLocationId)
        {
            var query = @"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,loc.LocationType
 ,issuedQuery.issuedCount as issuedCount
 ,issuedQuery.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) + IFNULL(dropOffAlertsToolCount.alertCount, 0) as toolAlerts 
 ,IFNULL(devManagedOutCnt.deviceManagedOutCount, 0) as deviceManagedOut
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,IFNULL(deviceAlertCount.alertCount, 0) as deviceAlerts
FROM Devices dev
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
INNER JOIN LocationsClosure tree ON dev.InventoryLocationID = tree.Descendant
LEFT JOIN (" + mBasicIssuedToolTempDb.DeviceIssuedCountQuery() + @") AS issuedQuery ON issuedQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(" + mBasicIssuedToolTempDb.DeviceOutOfBoxToolQuery() + @") AS outofBoxQuery ON outofBoxQuery.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(" + mBasicIssuedToolTempDb.DeviceAlertsToolCountQuery() + @") AS alertsToolCount ON alertsToolCount.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS deviceManagedOutCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.HideIssuedTool = 1 
GROUP BY dev.InventoryLocationID
) AS devManagedOutCnt ON devManagedOutCnt.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(
SELECT
  dev.InventoryLocationID
 ,COUNT(ts.StatusID) AS alertCount
FROM Devices dev
INNER JOIN Tools t ON t.ID = dev.ToolID
INNER JOIN ToolStatus ts ON ts.ToolID = t.ID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
t.ID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY dev.InventoryLocationID
) AS deviceAlertCount ON deviceAlertCount.InventoryLocationID = dev.InventoryLocationID

LEFT JOIN
(" + mBasicIssuedToolTempDb.DeviceDropOffAlertsToolCountQuery() + @") AS dropOffAlertsToolCount ON dropOffAlertsToolCount.InventoryLocationID = dev.InventoryLocationID

WHERE loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY deviceAlerts DESC, toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
";

            using (var outerCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {

                outerCommand.Parameters.Add(DalFactory.GetDbParameter("@filterLocationId", SqlDbType.Int, filterLocationId));

                var retVal = new List<DashboardStatusDisplay>();

                using (var outerReader = outerCommand.ExecuteReader())
                {
                    while (outerReader.Read())
                    {
                        // Columns are read by position. LocationType (index 2) and deviceAlerts
                        // (index 8) are not passed on, and deviceAlerts only shapes the ORDER BY.
                        // The managed-out count becomes a flag that is true for any count above
                        // zero.
                        retVal.Add(new DashboardStatusDisplay(Convert.ToInt32(outerReader[0]), Convert.ToString(outerReader[1]), Convert.ToInt32(outerReader[3]), Convert.ToInt32(outerReader[4]), Convert.ToInt32(outerReader[5]), Convert.ToInt32(outerReader[6]) > 0, Convert.ToInt32(outerReader[7]), 0));
                    }

                }

                return retVal;
            }
        }

        /// <summary>
        /// Lists work locations that are not deactivated and lie under filterLocationId. Each
        /// metric subquery starts from all Locations with a LEFT JOIN to a system-wide temp table,
        /// so every location gets a row, and for the quantity sums IFNULL gives 0 where nothing
        /// matches. The alert subquery uses inner joins and yields rows only for locations with
        /// alerts, which is why the outer IFNULL is there.
        /// </summary>
        public List<DashboardStatusDisplay> GetWorkLocationStatusList(int filterLocationId)
        {
            // Four placeholders receive the same issued table; only {1} is the out-of-box table,
            // and {5} is the work-location type.
            var query = string.Format(@"
 SELECT
  loc.ID AS locID
 ,loc.Name
 ,issuedQuery.issuedCount as issuedCount
 ,issuedEmp.employeesWithIssuedCount
 ,IFNULL(alertsToolCount.alertCount, 0) as toolAlerts
 ,outofBoxQuery.issuedCount as outOfBoxCount
 ,issuedDev.devicesWithIssuedCount as issuedFromDevCount
FROM Locations loc
INNER JOIN LocationsClosure tree ON loc.ID = tree.Descendant
LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {0} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedQuery ON issuedQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,IFNULL(SUM(fi.Quantity),0) AS issuedCount
FROM Locations loc
LEFT JOIN {1} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS outofBoxQuery ON outofBoxQuery.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
FROM Locations loc
LEFT JOIN {2} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedEmp ON issuedEmp.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
 ,COUNT(DISTINCT fi.DeviceLocationId) AS devicesWithIssuedCount
FROM Locations loc
LEFT JOIN {3} fi ON fi.LocationID = loc.ID
GROUP BY loc.ID
) AS issuedDev ON issuedDev.ID = loc.ID

LEFT JOIN
(
SELECT
  loc.ID
  ,COUNT(ts.StatusID) AS alertCount
FROM Locations loc 
INNER JOIN {4} fi ON fi.LocationID = loc.ID
INNER JOIN ToolStatus ts ON ts.ToolID = fi.ToolID
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
WHERE st.GenerateAlert = 1 AND
fi.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
GROUP BY loc.ID
) AS alertsToolCount ON alertsToolCount.ID = loc.ID

WHERE loc.LocationType = {5} AND loc.Deactivated = 0 AND tree.Ancestor = @filterLocationId
ORDER BY toolAlerts DESC, issuedCount DESC, outOfBoxCount DESC
", mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.OUTOFBOX_SYSTEM_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, mBasicIssuedToolTempDb.ISSUED_SYSTEM_TEMP_TABLE_NAME, (int)LocationTypes.WorkLocation);

            using (var outerCommand = DalFactory.GetDbCommand(query, mDbConnection))
            {

                outerCommand.Parameters.Add(DalFactory.GetDbParameter("@filterLocationId", SqlDbType.Int, filterLocationId));

                var retVal = new List<DashboardStatusDisplay>();

                using (var outerReader = outerCommand.ExecuteReader())
                {
                    while (outerReader.Read())
                    {
                        // Work locations have no managed-out device flag, so false is passed; the
                        // last value is the count of distinct devices issuing to this location.
                        retVal.Add(new DashboardStatusDisplay(Convert.ToInt32(outerReader[0]), Convert.ToString(outerReader[1]), Convert.ToInt32(outerReader[2]), Convert.ToInt32(outerReader[3]), Convert.ToInt32(outerReader[4]), false, Convert.ToInt32(outerReader[5]), Convert.ToInt32(outerReader[6])));
                    }

                }

                return retVal;
            }
        }
    }
}
