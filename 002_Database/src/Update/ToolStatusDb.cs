/*
 * Stores and queries per-tool status rows in the ToolStatus table, using one DbConnection passed
 * in at construction. Rows can be written one at a time, in bulk through a DataTable, or added to
 * every active device tool at once. They are removed by tool and status pair, by tool, or for
 * deactivated tools. Reads join statuses with StatusTypes and fold a device's tools into
 * DeviceStatusFlags, or build AlertDisplay lists for a location subtree. Each method builds, runs
 * and disposes its own command, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using Database.DisplayClasses;

namespace Database.Update
{
    // ===============================================================================================================
    public class ToolStatusDb : IDbUpdater<WcfToolStatus>, IDbUpdaterBulk<WcfToolStatus>, IDbDelete<WcfToolStatus>
    {
        // private constructor attributes
        private readonly DbConnection mDbConnection;

        // ===============================================================================================================
        [Flags]
        public enum DeviceStatusFlags
        {
            /// <summary>
            /// GetAlertFlagsForDevice ORs these bits together. AllGood is zero, so a result with no
            /// bit set means no alert and no Andon state, and ToolAlert and DeviceAlert can both be
            /// set at once.
            /// </summary>
            AllGood = 0,
            ToolAlert = 1 << 0,
            DeviceAlert = 1 << 1,
            AndonSolid = 1 << 2,
            AndonBlink = 1 << 3
        }

        // ===============================================================================================================
        public ToolStatusDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        // ===============================================================================================================
        public void Add(WcfToolStatus status)
        {
            using var cmd = DalFactory.GetDbCommand(
                @"INSERT INTO ToolStatus
            (ToolID, StatusID, Info, EmployeeID, DateApplied, DataSerialized)
            VALUES
            (@toolId, @statusId, @info, @employeeId, @dateApplied, @dataSerialized)", mDbConnection);

            // The parameter names bound here must match the VALUES list above. AddForActiveDevices
            // uses the same helper.
            AddCommandParameters(cmd, status);
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        private void AddCommandParameters(DbCommand command, WcfToolStatus status)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, status.ToolID));
            command.Parameters.Add(DalFactory.GetDbParameter("@statusId", SqlDbType.Int, status.StatusID));
            // Info and EmployeeID are optional. When either has no value it is sent as DBNull, so
            // the column is NULL rather than zero.
            command.Parameters.Add(DalFactory.GetDbParameter("@info", SqlDbType.Int,
                status.Info.HasValue ? (object)status.Info : DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int,
                status.EmployeeID.HasValue ? (object)status.EmployeeID : DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@dateApplied", SqlDbType.DateTime, status.DateApplied));   
            // Null, empty and whitespace-only text are all stored as NULL, so "   " and null end
            // up the same.
            command.Parameters.Add(DalFactory.GetDbParameter("@dataSerialized", SqlDbType.NVarChar,
                !string.IsNullOrWhiteSpace(status.DataSerialized) ? (object)status.DataSerialized : DBNull.Value));
        }

        // ===============================================================================================================
        public void Add(List<WcfToolStatus> statuses)
        {
            // The columns mirror the ToolStatus columns written by the single-row INSERT in Add.
            using var statusTable = new DataTable();
            statusTable.Columns.Add("ToolID", typeof(int));
            statusTable.Columns.Add("StatusID", typeof(int));
            statusTable.Columns.Add("Info", typeof(int));
            statusTable.Columns.Add("EmployeeID", typeof(int));
            statusTable.Columns.Add("DateApplied", typeof(DateTime));
            statusTable.Columns.Add("DataSerialized", typeof(string));

            // Values go in as given. Unlike AddCommandParameters, this path does not turn
            // whitespace-only DataSerialized into NULL. An empty list produces an empty table.
            for (var i = 0; i < statuses.Count; i++)
                statusTable.Rows.Add(statuses[i].ToolID, statuses[i].StatusID, statuses[i].Info, statuses[i].EmployeeID,
                    statuses[i].DateApplied, statuses[i].DataSerialized);

            DalFactory.BulkInsert(mDbConnection, "ToolStatus", statusTable);
        }

        // ===============================================================================================================
        public void AddForActiveDevices(WcfToolStatus status)
        {
            // MERGE is SQL Server syntax, so any other engine is refused before any SQL runs.
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLServer)
                throw new NotSupportedException("Only supported for SQLServer engine");

            // The source has one row for each tool that has a Devices row and is not deactivated.
            // A row is inserted only for tools that don't already hold this StatusID. Example:
            // device tools 5 and 7 are active, and tool 7 already has status 3, so adding status 3
            // inserts a single row, for tool 5.
            using var cmd = DalFactory.GetDbCommand(@"
            MERGE ToolStatus AS ts
                USING
                (SELECT ToolId FROM Devices INNER JOIN Tools ON Devices.ToolID = Tools.ID WHERE Tools.Deactivated = 0) AS Source
                    ON (ts.ToolId = Source.ToolId AND ts.StatusId = @statusId)
                    WHEN NOT MATCHED BY TARGET THEN
                INSERT
                    (ToolID, StatusID, Info, EmployeeID, DateApplied, DataSerialized)
                VALUES
                    (Source.ToolId, @statusId, @info, @employeeId, @dateApplied, @dataSerialized);", mDbConnection);

            // Info, EmployeeID, DateApplied and DataSerialized from this one status are copied
            // into every row the MERGE inserts.
            AddCommandParameters(cmd, status);
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public void Delete(WcfToolStatus status)
        {
            // Removes every row with this tool and status pair, so duplicate rows go together. The
            // tool's other statuses stay.
            using var cmd = DalFactory.GetDbCommand("DELETE FROM ToolStatus WHERE ToolID = @toolId AND StatusID = @statusId", mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, status.ToolID));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@statusId", SqlDbType.Int, status.StatusID));

            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public DeviceStatusFlags GetAlertFlagsForDevice(int deviceId)
        {
            // Returns one row per tool located at the device. Each row holds the highest
            // GenerateAlert and HideIssuedTool across the tool's statuses and the highest
            // AndonCustomBehavior. It also holds the highest negative behavior with its sign bit
            // cleared. InventoryLocationID comes from the tool's Devices row and is NULL when the
            // tool is not itself a device.
            using var cmd = DalFactory.GetDbCommand(@"
SELECT
    MAX(CAST(st.GenerateAlert AS int)) as GenerateAlert,
    MAX(st.AndonCustomBehavior) as AndonCustomMax,
    MAX(CASE WHEN st.AndonCustomBehavior < 0 THEN (st.AndonCustomBehavior & 0x7FFFFFFF) ELSE 0 END) as AndonCustomMasked,
    MAX(CAST(st.HideIssuedTool AS int)) as HideIssuedTool,
    d.InventoryLocationID
FROM ToolStatus ts 
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
INNER JOIN Tools t ON t.ID = ts.ToolID
LEFT JOIN Devices d ON ts.ToolID = d.ToolID
WHERE t.DeviceLocationID = @deviceId
GROUP BY ts.ToolId, d.InventoryLocationID
", mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceId", SqlDbType.Int, deviceId));

            using var reader = cmd.ExecuteReader();

            var deviceStatusFlags = DeviceStatusFlags.AllGood;
            var maxAndonCustom = 0;
            while (reader.Read())
            {
                // Only a non-negative maximum counts here. The int is widened to long with its
                // sign, so bit 31 is set exactly when raw is negative.
                var raw = Convert.ToInt32(reader["AndonCustomMax"]);
                if ((raw & (1L << 31)) == 0)
                    maxAndonCustom = Math.Max(maxAndonCustom, raw);

                // A tool with any HideIssuedTool status keeps only its non-negative Andon value
                // and raises no alert.
                var hideIssuedTool = Convert.ToBoolean(reader["HideIssuedTool"]);
                if (!hideIssuedTool)
                {
                    // Negative behaviors count once their sign bit is cleared. Example: statuses
                    // with behaviors 0 and -2147483646 give AndonCustomMax 0 and AndonCustomMasked
                    // 2, so a tool that is not hidden raises the maximum to 2.
                    var masked = Convert.ToInt32(reader["AndonCustomMasked"]);
                    maxAndonCustom = Math.Max(maxAndonCustom, masked);
                }

                if (Convert.ToBoolean(reader["GenerateAlert"]) && !hideIssuedTool)
                {
                    // A tool that is not a device raises ToolAlert. A device tool raises
                    // DeviceAlert only when its own inventory location is this device, and
                    // otherwise adds nothing.
                    if (Convert.IsDBNull(reader["InventoryLocationID"]))
                        deviceStatusFlags |= DeviceStatusFlags.ToolAlert;
                    else if (Convert.ToInt32(reader["InventoryLocationID"]) == deviceId)
                        deviceStatusFlags |= DeviceStatusFlags.DeviceAlert;
                }
            }

            // Only the maximum across all tools decides the Andon flag. A value of 2 sets
            // AndonBlink, 1 sets AndonSolid, and 0 or anything above 2 sets neither, so blink wins
            // over solid.
            if (maxAndonCustom == 2)
                deviceStatusFlags |= DeviceStatusFlags.AndonBlink;
            else if (maxAndonCustom == 1)
                deviceStatusFlags |= DeviceStatusFlags.AndonSolid;

            return deviceStatusFlags;
        }

        // ===============================================================================================================
        public void DeleteAllForToolId(int toolId)
        {
            // Clears every status of the tool, whatever its StatusID.
            using var cmd = DalFactory.GetDbCommand("DELETE FROM ToolStatus WHERE ToolID = @toolId", mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        public void DeleteAllAssignedToDeactivatedTools()
        {
            // The subquery picks the IDs of deactivated tools that have status rows, so all
            // statuses of those tools are removed in one statement.
            using var cmd = DalFactory.GetDbCommand(
                @"
DELETE FROM ToolStatus
WHERE ToolId IN (
  SELECT ToolId FROM ToolStatus ts
  INNER JOIN Tools
    ON (Tools.ID = ts.ToolID and Tools.Deactivated = 1 ))", mDbConnection);
            cmd.ExecuteNonQuery();
        }

        // ===============================================================================================================
        /// <summary> fetches info needed to display all current alerts that tree-based tools have.
        /// </summary>
        public List<AlertDisplay> GetStatusAlertDisplayList(int filterLocationId, Languages language)
        {
            // The text column is chosen by splicing the language's culture string into the SQL,
            // because a column name cannot be a parameter. A tool shows up through a device at its
            // device location or at the location it is issued to. That location must lie under
            // filterLocationID in LocationsClosure. A tool with any HideIssuedTool status is left
            // out entirely, and a tool with several alerting statuses gives several rows.
            using var cmd = DalFactory.GetDbCommand(@"
SELECT
  ts.ToolID
 ,mt.PartNumber 
 ,ts.StatusID
 ,ct." + language.ToCultureString() + @" 
 ,loc.Id
 ,loc.Name
 ,ts.EmployeeID
 ,e.DisplayName
 ,ts.DateApplied
FROM ToolStatus ts
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
INNER JOIN CustomText ct ON ct.ID = st.NameTextID
LEFT JOIN employees e ON e.ID = ts.EmployeeID
INNER JOIN Tools t ON t.ID = ts.ToolID
LEFT JOIN IssuedTools it on it.ToolID = ts.ToolID
INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
INNER JOIN Devices dev ON dev.InventoryLocationID = t.DeviceLocationID OR dev.InventoryLocationID = it.LocationID
INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
LEFT JOIN LocationsClosure tree ON tree.Descendant = loc.ID
WHERE
  st.GenerateAlert = 1 AND tree.Ancestor = @filterLocationID AND
    t.ID NOT IN
     (
       SELECT
          ts2.ToolID
       FROM ToolStatus ts2
       INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
       WHERE st2.HideIssuedTool = 1
     )
", mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@filterLocationID", SqlDbType.Int, filterLocationId));

            var retlist = new List<AlertDisplay>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Columns are read by position, so this order must match the SELECT list.
                // EmployeeID and DisplayName come from a LEFT JOIN and become a null int and a
                // null string when missing. The last argument is false here and true in the
                // work-location list.
                retlist.Add(new AlertDisplay(Convert.ToInt32(reader[0]), 
                    Convert.ToString(reader[1]),
                    Convert.ToInt32(reader[2]),
                    Convert.ToString(reader[3]),
                    Convert.ToInt32(reader[4]),
                    Convert.ToString(reader[5]),
                    !Convert.IsDBNull(reader[6]) ? Convert.ToInt32(reader[6]) : default(int?),
                    Convert.IsDBNull(reader[7]) ? null : Convert.ToString(reader[7]),
                    Convert.ToDateTime(reader[8]),
                    false));
            }

            return retlist;
        }

        // ===============================================================================================================
        /// <summary>
        /// fetches info needed to display all current alerts that tree-based tools have. Only pulls those that
        /// show at the current location.
        /// </summary>
        public List<AlertDisplay> GetStatusAlertDisplayListForWorkLocations(int filterLocationId, Languages language)
        {
            // Unlike GetStatusAlertDisplayList, the tool must be issued and Devices is not joined.
            // The location is the issue location, and its LocationType must be 2, which the
            // interpolation splices in as a literal.
            using var cmd = DalFactory.GetDbCommand($@"
SELECT
ts.ToolID
,mt.PartNumber 
,ts.StatusID
,ct.{language.ToCultureString()} 
,loc.Id
,loc.Name
,ts.EmployeeID
,e.DisplayName
,ts.DateApplied
FROM ToolStatus ts
INNER JOIN StatusTypes st ON st.ID = ts.StatusID
INNER JOIN CustomText ct ON ct.ID = st.NameTextID
LEFT JOIN employees e ON e.ID = ts.EmployeeID
INNER JOIN Tools t ON t.ID = ts.ToolID
INNER JOIN IssuedTools it ON it.ToolID = t.ID
INNER JOIN MasterTools mt ON mt.ID = t.MasterToolID
INNER JOIN Locations loc ON loc.ID = it.LocationID AND loc.LocationType = {2}
LEFT JOIN LocationsClosure tree ON tree.Descendant = loc.ID
WHERE
st.GenerateAlert = 1 AND tree.Ancestor = @filterLocationID AND
t.ID NOT IN
    (
    SELECT
        ts2.ToolID
    FROM ToolStatus ts2
    INNER JOIN StatusTypes st2 ON st2.ID = ts2.StatusID
    WHERE st2.HideIssuedTool = 1
    )
", mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@filterLocationID", SqlDbType.Int, filterLocationId));

            var retlist = new List<AlertDisplay>();
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Uses the same positional mapping as the list above, but every entry is flagged
                // true.
                retlist.Add(new AlertDisplay(Convert.ToInt32(reader[0]),
                    Convert.ToString(reader[1]),
                    Convert.ToInt32(reader[2]),
                    Convert.ToString(reader[3]),
                    Convert.ToInt32(reader[4]),
                    Convert.ToString(reader[5]),
                    !Convert.IsDBNull(reader[6]) ? Convert.ToInt32(reader[6]) : default(int?),
                    Convert.IsDBNull(reader[7]) ? null : Convert.ToString(reader[7]),
                    Convert.ToDateTime(reader[8]),
                    true));
            }

            return retlist;
        }
    }
}
