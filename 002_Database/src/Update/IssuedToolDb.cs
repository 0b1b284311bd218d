/*
 * Reads and writes rows of the IssuedTools table over a single DbConnection supplied at
 * construction. Each method builds its own command through DalFactory and disposes the command
 * before returning. Writes use the single-row Add and Update, which share AddParameters, and a
 * bulk Add that hands a filled DataTable to DalFactory.BulkInsert. Most reads map rows through
 * ExtractFromDataReader into WcfIssuedTool. The dashboard reads instead build
 * DashboardIssuedToolDisplay by column position. Many queries leave out tools that carry a status
 * whose StatusTypes.HideIssuedTool is 1, and the two device counts split on exactly that test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Database.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Exposes both the per-row updater and the bulk updater for WcfIssuedTool. The only state is
    /// the connection, so every call runs against whatever state that connection is in at the time.
    /// </summary>
    public class IssuedToolDb : IDbUpdater<WcfIssuedTool>, IDbUpdaterBulk<WcfIssuedTool>
    {
        /// <summary>
        /// Shared by every command this class creates. No code here opens, closes or disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;
        public IssuedToolDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIssuedTool issuedTool)
        {
                using (var command = DalFactory.GetDbCommand(
                    @"INSERT INTO IssuedTools
            (
                ToolID,
                LoggingToolID,
                EmployeeID,
                LocationID,
                GenericID,
                WorkOrder,
                IssuedTime,
                InTransit,
                Quantity,
                IssueBehavior
            )

            SELECT 
                @toolId,
                @loggingToolId,
                @employeeId, 
                @locationId,
                @genericId,
                @workOrder,
                @issuedTime,
                @inTransit,
                @quantity,
                mt.IssueBehavior
            FROM Tools
            INNER JOIN MasterTools mt ON mt.ID = Tools.MasterToolId
            WHERE Tools.ID = @toolId
            ", mDbConnection))
                {
                    // Adds every parameter, including @loggingToolId. Each named parameter appears
                    // once in the SQL and is bound once here.
                    AddParameters(command, issuedTool);
                    command.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Unlike the single-row Add, IssueBehavior here comes from each object, cast to int, and
        /// no join checks that the tool or master tool exists. The columns are added in the same
        /// order as the single-row insert's column list, and each row's values below must follow
        /// that order. An empty list still produces an empty table that is passed to BulkInsert.
        /// </summary>
        public void Add(List<WcfIssuedTool> tools)
        {
            using (var table = new DataTable())
            {
                table.Columns.Add("ToolID", typeof(int));
                table.Columns.Add("LoggingToolID", typeof(int));
                table.Columns.Add("EmployeeID", typeof(int));
                table.Columns.Add("LocationID", typeof(int));
                table.Columns.Add("GenericID", typeof(int));
                table.Columns.Add("WorkOrder", typeof(string));
                table.Columns.Add("IssuedTime", typeof(DateTime));
                table.Columns.Add("InTransit", typeof(bool));
                table.Columns.Add("Quantity", typeof(decimal));
                table.Columns.Add("IssueBehavior", typeof(int));

                // One DataRow per tool, with values in the column order declared above. For
                // example, the tenth value is the IssueBehavior enum cast to int to fit the int
                // column.
                for (var i = 0; i < tools.Count; i++)
                {
                    table.Rows.Add(tools[i].ToolId, tools[i].LoggingToolId, tools[i].EmployeeId, tools[i].LocationId, tools[i].GenericId, tools[i].WorkOrder, tools[i].IssuedTime, tools[i].InTransit, tools[i].Quantity, (int)tools[i].IssueBehavior);
                }

                // The whole table goes to DalFactory.BulkInsert against IssuedTools in one call
                // rather than as one INSERT per tool.
                DalFactory.BulkInsert(mDbConnection, "IssuedTools", table);
            }
        }

        /// <summary>
        /// Rewrites every column except ToolID, LoggingToolID and IssueBehavior, matching rows by
        /// ToolID.
        /// </summary>
        public bool Update(WcfIssuedTool issuedTool)
        {
                using (var command = DalFactory.GetDbCommand(
                    @"UPDATE IssuedTools
            SET
                EmployeeID = @employeeId,
                LocationID = @locationId,
                GenericID = @genericId,
                WorkOrder = @workOrder,
                IssuedTime = @issuedTime,
                InTransit = @inTransit,
                Quantity = @quantity
                    
            WHERE IssuedTools.ToolID = @toolId
            ", mDbConnection))
                {
                    AddParameters(command, issuedTool);
                    // Returns true only when exactly one row changed. Zero matching rows gives
                    // false. If ToolID matched two rows, both are updated but the method still
                    // returns false.
                    return (command.ExecuteNonQuery() == 1);
                }
        }

        /// <summary>
        /// Removes every row whose ToolID matches. A tool id with no rows is a no-op, and the
        /// caller gets no signal either way.
        /// </summary>
        public void Delete(int toolId)
        {
                using (var command = DalFactory.GetDbCommand(
                        @"DELETE FROM IssuedTools WHERE IssuedTools.ToolID = @targetToolId", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetToolId", SqlDbType.Int, toolId));
                    command.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// The nullable ids and WorkOrder are mapped to DBNull.Value, because ADO.NET sends SQL
        /// NULL only for DBNull.Value and not for a C# null. The (object) casts give both branches
        /// of each conditional a common type.
        /// </summary>
        private void AddParameters(DbCommand command, WcfIssuedTool issuedTool)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, issuedTool.ToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@loggingToolId", SqlDbType.Int, issuedTool.LoggingToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, issuedTool.EmployeeId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, issuedTool.LocationId == null ? DBNull.Value : (object)issuedTool.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@genericId", SqlDbType.Int, issuedTool.GenericId == null ? DBNull.Value : (object)issuedTool.GenericId));
            command.Parameters.Add(DalFactory.GetDbParameter("@workOrder", SqlDbType.NVarChar, (object)issuedTool.WorkOrder ?? DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@issuedTime", SqlDbType.DateTime, issuedTool.IssuedTime));
            command.Parameters.Add(DalFactory.GetDbParameter("@inTransit", SqlDbType.Bit, issuedTool.InTransit));
            command.Parameters.Add(DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, issuedTool.Quantity));
        }

        /// <summary>
        /// Reads only the first row. It returns null when no row matches, and if several rows share
        /// the ToolID, which one comes first is not defined, since there is no ORDER BY.
        /// </summary>
        public WcfIssuedTool GetById(int toolId)
        {
                using (var command = DalFactory.GetDbCommand(
                    @"SELECT * FROM IssuedTools WHERE ToolID = @targetToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@targetToolID", SqlDbType.Int, toolId));

                    using (var dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            return ExtractFromDataReader(dr);
                        }

                        return null;
                    }                
                }
        }

        /// <summary>
        /// The one value is compared against both ToolID and LoggingToolID. A row matching both
        /// conditions is still returned once, because the OR filters rows rather than joining. No
        /// match gives an empty list, not null.
        /// </summary>
        public List<WcfIssuedTool> GetByIdOrLoggingId(int toolId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT * FROM IssuedTools WHERE ToolID = @targetToolID OR LoggingToolID = @targetToolID", mDbConnection))
            {
                var toReturn = new List<WcfIssuedTool>();
                command.Parameters.Add(DalFactory.GetDbParameter("@targetToolID", SqlDbType.Int, toolId));

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(dr));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Clears issue records for every tool whose Tools.Deactivated is 1. Rows whose ToolID has
        /// no Tools row are kept, because the inner join drops them from the subquery.
        /// </summary>
        public void DeleteAllAssignedToDeactivatedTools()
        {
            using (var command = DalFactory.GetDbCommand(
@"
DELETE FROM IssuedTools
WHERE ToolId IN (
  SELECT ToolId FROM IssuedTools it
  INNER JOIN Tools
    ON (Tools.ID = it.ToolID and Tools.Deactivated = 1 ))", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the entire table into memory with no filter or ordering.
        /// </summary>
        public List<WcfIssuedTool> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand(
                @"SELECT * FROM IssuedTools", mDbConnection))
            {
                var toReturn = new List<WcfIssuedTool>();

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(dr));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Filters on the tool's own DeviceLocationID, not on IssuedTools.LocationID. SELECT * here
        /// returns the Tools columns as well, but the mapper reads IssuedTools columns by name.
        /// </summary>
        public List<WcfIssuedTool> GetListOfAllForDevice(int deviceLocationId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"
SELECT * FROM IssuedTools
INNER JOIN Tools ON Tools.ID = IssuedTools.ToolID
WHERE Tools.DeviceLocationID = @deviceLocationId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                var toReturn = new List<WcfIssuedTool>();

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(dr));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// When isLegacyRead is true, each result's LoggingToolId is set from ToolID and the
        /// LoggingToolID column is not read.
        /// </summary>
        public List<WcfIssuedTool> GetListOfByIssueBehavior(IssueBehavior behavior, bool isLegacyRead)
        {
                using (var command = DalFactory.GetDbCommand(
                    @"SELECT * FROM IssuedTools WHERE IssueBehavior = @behavior", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@behavior", SqlDbType.Int, (int)behavior));
                    var toReturn = new List<WcfIssuedTool>();

                    using (var dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            toReturn.Add(ExtractFromDataReader(dr, isLegacyRead));
                        }
                    }

                    return toReturn;
                }
        }

        /// <summary>
        /// Returns rows issued before pastDueTime that have no IssuedPastDue status row yet and no
        /// hiding status. For example, a tool issued at 08:00 with a cutoff of 10:00 and no status
        /// rows is returned. Once the caller records IssuedPastDue for it, the LEFT JOIN finds that
        /// row, ts.ToolID is no longer NULL, and the tool drops out.
        /// </summary>
        public List<WcfIssuedTool> GetListOfIssuedToolsNeedingPastDueStatusSet(DateTime pastDueTime)
        {
            // The IssuedPastDue id comes from the ToolStatuses enum and is formatted into the SQL as
            // a number. Only @pastDueTime is passed as a parameter.
            using (var command = DalFactory.GetDbCommand(
                string.Format(
                 @"SELECT it.* FROM IssuedTools it
LEFT JOIN ToolStatus ts ON ts.ToolID = it.ToolID AND ts.StatusID = {0}
WHERE it.IssuedTime < @pastDueTime
AND ts.ToolID IS NULL
AND it.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st ON st.ID = ts2.StatusID
   WHERE st.HideIssuedTool = 1
)",
            ((int)ToolStatuses.IssuedPastDue)), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pastDueTime", SqlDbType.DateTime, pastDueTime));

                var toReturn = new List<WcfIssuedTool>();

                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(dr));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Returns the ids that currently hold IssuedPastDue but no longer qualify. That means
        /// their issue row is gone, they were issued after the cutoff, or they now carry a hiding
        /// status. The test is strict in both directions: a row issued exactly at pastDueTime is
        /// neither selected above nor cleared here. A tool with several IssuedTools rows can appear
        /// more than once.
        /// </summary>
        public List<int> GetToolIdsNeedingPastDueStatusCleared(DateTime pastDueTime)
        {
            using (var command = DalFactory.GetDbCommand(
                string.Format(
                      @"SELECT
  ts.ToolID as ID
FROM ToolStatus ts
  LEFT JOIN IssuedTools it ON it.ToolID = ts.ToolID
WHERE ts.StatusID = {0}
 AND (
  it.ToolID IS NULL
   OR
  it.IssuedTime > @pastDueTime
   OR
  ts.ToolID IN
 (
   SELECT
      ts.ToolID
   FROM ToolStatus ts
   INNER JOIN StatusTypes st ON st.ID = ts.StatusID
   WHERE st.HideIssuedTool = 1
))", ((int)ToolStatuses.IssuedPastDue)), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@pastDueTime", SqlDbType.DateTime, pastDueTime));

                var toReturn = new List<int>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Reads the aliased ID column, which is ts.ToolID.
                        toReturn.Add(Convert.ToInt32(dr["ID"]));
                    }
                }

                return toReturn;
            }
        }

        public List<WcfIssuedTool> GetListOfAllIssuedToEmployee(int empId)
        {
            using (var command = DalFactory.GetDbCommand(@"SELECT * FROM IssuedTools WHERE EmployeeId = @empId", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@empId", SqlDbType.Int, empId));
                var toReturn = new List<WcfIssuedTool>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        toReturn.Add(ExtractFromDataReader(dr));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Counts the device's issued tools that carry no hiding status. COUNT(*) always yields one
        /// row, so a device with none gives 0, and -1 comes back only if the reader returns no row
        /// at all.
        /// </summary>
        public int GetCountOfIssuedFromDevice(int deviceLocationId)
        {
            using (var command = DalFactory.GetDbCommand(@"
SELECT COUNT(*) as Cnt FROM IssuedTools it 
INNER JOIN Tools t ON it.ToolId = t.ID
WHERE t.DeviceLocationID = @deviceLocationId AND
it.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                using (var dr = command.ExecuteReader())
                {
                    // The count is read from the column aliased Cnt.
                    return dr.Read() ? Convert.ToInt32(dr["Cnt"]) : -1;
                }
            }
        }

        /// <summary>
        /// Selects the issued rows whose issue location equals workLocationId and whose tool is not
        /// hidden. The inner joins drop any row lacking an employee, tool, master tool or device
        /// location.
        /// </summary>
        public List<DashboardIssuedToolDisplay> GetDashboardIssuedToolsForWorkLocation(int workLocationId)
        {
            using (var command = DalFactory.GetDbCommand(
@"SELECT
  it.ToolID
 ,mt.PartNumber
 ,loc.ID
 ,loc.Name
 ,emp.ID
 ,emp.DisplayName
 ,it.LocationId
 ,itloc.Name
 ,itgen.Name
 ,it.WorkOrder
 ,it.IssuedTime
FROM IssuedTools it
INNER JOIN Employees emp ON emp.ID = it.EmployeeID
INNER JOIN Tools t ON t.ID = it.ToolID
INNER JOIN MasterTools mt ON mt.ID = t.MasterToolId
INNER JOIN Locations loc ON loc.ID = t.DeviceLocationID
LEFT JOIN Locations itloc ON it.LocationId = itloc.ID
LEFT JOIN LocationGenerics itgen ON it.GenericID = itgen.ID
WHERE it.LocationId = @workLocationId
AND
it.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
", mDbConnection))
            {
                // The mapping below reads columns by index, because several selected columns share
                // names: two are called ID and three are called Name. The order of the SELECT list
                // must therefore match the constructor's argument order.
                command.Parameters.Add(DalFactory.GetDbParameter("@workLocationId", SqlDbType.Int, workLocationId));

                var toReturn = new List<DashboardIssuedToolDisplay>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Index 6 (LocationId) becomes -1 when NULL, which cannot happen here
                        // because the WHERE clause requires it to equal the parameter. Indexes 7
                        // to 9 become null when NULL. The remaining indexes are converted
                        // directly.
                        toReturn.Add(new DashboardIssuedToolDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), Convert.ToInt32(dr[2]), Convert.ToString(dr[3]),
                            Convert.ToInt32(dr[4]), Convert.ToString(dr[5]),
                            Convert.IsDBNull(dr[6]) ? -1 : Convert.ToInt32(dr[6]), Convert.IsDBNull(dr[7]) ? null : Convert.ToString(dr[7])
                            , Convert.IsDBNull(dr[8]) ? null : Convert.ToString(dr[8]), Convert.IsDBNull(dr[9]) ? null : Convert.ToString(dr[9]),
                            Convert.ToDateTime(dr[10])));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Matches a row when either the tool's home device or the issue location equals deviceId.
        /// A tool issued from device 5 to location 7 therefore appears for both 5 and 7.
        /// </summary>
        public List<DashboardIssuedToolDisplay> GetDashboardIssuedToolsForDevice(int deviceId)
        {
            using (var command = DalFactory.GetDbCommand(
@"SELECT
  it.ToolID
 ,mt.PartNumber
 ,loc.ID
 ,loc.Name
 ,emp.ID
 ,emp.DisplayName
 ,it.LocationId
 ,itloc.Name
 ,itgen.Name
 ,it.WorkOrder
 ,it.IssuedTime
FROM IssuedTools it
INNER JOIN Employees emp ON emp.ID = it.EmployeeID
INNER JOIN Tools t ON t.ID = it.ToolID
INNER JOIN MasterTools mt ON mt.ID = t.MasterToolId
INNER JOIN Locations loc ON loc.ID = t.DeviceLocationID
LEFT JOIN Locations itloc ON it.LocationId = itloc.ID
LEFT JOIN LocationGenerics itgen ON it.GenericID = itgen.ID
WHERE (t.DeviceLocationID = @deviceID OR it.LocationId = @deviceID) AND
it.ToolID NOT IN
 (
   SELECT
      ts2.ToolID
   FROM ToolStatus ts2
   INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
   WHERE st2.HideIssuedTool = 1
)
", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceID", SqlDbType.Int, deviceId));

                var toReturn = new List<DashboardIssuedToolDisplay>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Uses the same positional mapping as the work-location query. Here
                        // LocationId can be NULL for tools matched only by DeviceLocationID,
                        // giving -1 and a null location name.
                        toReturn.Add(new DashboardIssuedToolDisplay(Convert.ToInt32(dr[0]), Convert.ToString(dr[1]), Convert.ToInt32(dr[2]), Convert.ToString(dr[3]),
                            Convert.ToInt32(dr[4]), Convert.ToString(dr[5]),
                            Convert.IsDBNull(dr[6]) ? -1 : Convert.ToInt32(dr[6]), Convert.IsDBNull(dr[7]) ? null : Convert.ToString(dr[7])
                            , Convert.IsDBNull(dr[8]) ? null : Convert.ToString(dr[8]), Convert.IsDBNull(dr[9]) ? null : Convert.ToString(dr[9]),
                            Convert.ToDateTime(dr[10])));
                    }
                }

                return toReturn;
            }
        }

        /// <summary>
        /// Reads columns by name, so any query whose result set has these column names can reuse
        /// it. quantityStringColumn lets a caller take the quantity from a differently named
        /// column. Non-nullable columns go through Convert.ToInt32, ToDateTime, ToBoolean or
        /// ToDecimal, which throw InvalidCastException on DBNull. Only LocationID, GenericID and
        /// WorkOrder are checked for NULL.
        /// </summary>
        internal static WcfIssuedTool ExtractFromDataReader(DbDataReader dr, bool supportLegacyRead = false, string quantityStringColumn = "Quantity")
        {
            var issuedTool = new WcfIssuedTool
            {
                ToolId = Convert.ToInt32(dr["ToolID"])
            };

            // With supportLegacyRead, LoggingToolId is set to ToolID and the LoggingToolID column
            // is never read.
            issuedTool.LoggingToolId = supportLegacyRead ? Convert.ToInt32(dr["ToolID"]) : Convert.ToInt32(dr["LoggingToolID"]);
            issuedTool.EmployeeId = Convert.ToInt32(dr["EmployeeID"]);
            issuedTool.LocationId = Convert.IsDBNull(dr["LocationID"]) ? (int?)null : Convert.ToInt32(dr["LocationID"]);
            issuedTool.GenericId = Convert.IsDBNull(dr["GenericID"]) ? (int?)null : Convert.ToInt32(dr["GenericID"]);
            issuedTool.WorkOrder = Convert.IsDBNull(dr["WorkOrder"]) ? null : Convert.ToString(dr["WorkOrder"]);
            issuedTool.IssuedTime = Convert.ToDateTime(dr["IssuedTime"]);
            issuedTool.InTransit = Convert.ToBoolean(dr["InTransit"]);
            issuedTool.Quantity = Convert.ToDecimal(dr[quantityStringColumn]);
            // The stored integer is cast to the enum without any range check.
            issuedTool.IssueBehavior = (IssueBehavior)Convert.ToInt32(dr["IssueBehavior"]);

            return issuedTool;
        }

        /// <summary>
        /// This is the complement of GetCountOfIssuedFromDevice: it counts the device's issued
        /// tools that do carry a hiding status. For example, if a device has 5 issued rows and 2 of
        /// them have a hiding status, this returns 2 and the other method returns 3.
        /// </summary>
        public int GetCountOfIssuedAndManagedOutFromDevice(int deviceLocationId)
        {
            using (var command = DalFactory.GetDbCommand(@"
SELECT COUNT(*) as Cnt FROM IssuedTools issued
INNER JOIN Tools t ON t.ID = issued.ToolID
WHERE t.DeviceLocationID = @deviceLocationId AND
issued.ToolID IN
 (
   SELECT
      ts.ToolID
   FROM ToolStatus ts
   INNER JOIN StatusTypes st ON st.ID = ts.StatusID
   WHERE st.HideIssuedTool = 1
)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@deviceLocationId", SqlDbType.Int, deviceLocationId));
                using (var dr = command.ExecuteReader())
                {
                    return dr.Read() ? Convert.ToInt32(dr["Cnt"]) : -1;
                }
            }
        }
    }
}
