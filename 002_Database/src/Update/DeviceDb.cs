/*
 * Persists Devices rows keyed by serial number through a caller-supplied connection, and offers a
 * tool lookup, an online/offline count and a static routine that refreshes a device's PC, OS and
 * hardware descriptions. Add and Update share AddParameters, which turns missing nullable values
 * into DBNull. Update then uses COALESCE so that a null PcInfo, OsVersion or HwInfo keeps the
 * stored text rather than clearing it. UpdateEquipmentInformation first compares freshly read
 * descriptions with the device's fields in memory. Only if one changed does it open its own
 * connection, update the device row and then record a pending update for the device's location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Common;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class DeviceDb : IDbUpdaterFull<WcfDevice>, IDbUpdaterBulk<WcfDevice>
    {
        /// <summary>
        /// Never opened, closed or disposed by instance methods; the caller manages its lifetime.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public DeviceDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        /// <summary>
        /// ID is not in the column list, so the table supplies it; the serial number is inserted as
        /// given.
        /// </summary>
        public void Add(WcfDevice device)
        {
            var sql = @"INSERT INTO Devices
            (
                SerialNumber,
                SoftwareVersion,
                LastConnect,
                InventoryLocationID,
                ToolID,
                DetectionTolerance,
                PcInfo,
                OsVersion,
                HwInfo
            )
            VALUES
            (
                @serialNumber,
                @softwareVersion,
                @lastConnect,
                @inventoryLocationID,
                @toolID,
                @detectionTolerance,
                @pcInfo,
                @osVersion,
                @hwInfo
            )";

            using (var insertCommand = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                AddParameters(insertCommand, device);
                insertCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The object array order must match the column order defined above, because rows are
        /// filled positionally.
        /// </summary>
        public void Add(List<WcfDevice> devices)
        {
            using (var dataTable = new DataTable())
            {
                dataTable.Columns.Add("SerialNumber", typeof(string));
                dataTable.Columns.Add("SoftwareVersion", typeof(string));
                dataTable.Columns.Add("LastConnect", typeof(DateTime));
                dataTable.Columns.Add("InventoryLocationID", typeof(int));
                dataTable.Columns.Add("ToolID", typeof(int));
                dataTable.Columns.Add("DetectionTolerance", typeof(int));
                dataTable.Columns.Add("PcInfo", typeof(string));
                dataTable.Columns.Add("OsVersion", typeof(string));
                dataTable.Columns.Add("HwInfo", typeof(string));

                for (int i = 0; i < devices.Count; i++)
                {
                    dataTable.Rows.Add(new object[] { devices[i].SerialNumber,
                                                      devices[i].SoftwareVersion,
                                                      devices[i].LastConnect,
                                                      devices[i].InventoryLocationId,
                                                      devices[i].ToolId,
                                                      devices[i].DetectionTolerance,
                                                      devices[i].PcInfo,
                                                      devices[i].OsVersion,
                                                      devices[i].HwInfo });
                }

                DalFactory.BulkInsert(mDbConnection, "Devices", dataTable);
            }
        }

        /// <summary>
        /// The row is located by SerialNumber, which this method never changes. A null LastConnect
        /// or ToolId is written as NULL, whereas a null PcInfo, OsVersion or HwInfo leaves the
        /// stored value, e.g. OsVersion null keeps the old OsVersion while ToolId null clears
        /// ToolID.
        /// </summary>
        public void Update(WcfDevice device)
        {
            var sql = @"UPDATE Devices
            SET
                SoftwareVersion = @softwareVersion,
                LastConnect = @lastConnect,
                InventoryLocationID = @inventoryLocationID,
                ToolID = @toolID,
                DetectionTolerance = @detectionTolerance,
                PcInfo = COALESCE(@pcInfo, PcInfo),
                OsVersion = COALESCE(@osVersion, OsVersion),
                HwInfo = COALESCE(@hwInfo, HwInfo)
            WHERE Devices.SerialNumber = @serialNumber";

            using (var updateCommand = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                AddParameters(updateCommand, device);
                updateCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true as soon as one matching row exists; the reader's first Read reports whether
        /// any device references the tool.
        /// </summary>
        public bool IsDeviceTool(int toolId)
        {
            var sql = "SELECT 1 FROM Devices WHERE ToolID = @toolId";

            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId));
                using (var reader = command.ExecuteReader())
                    return reader.Read();
            }
        }

        /// <summary>
        /// Shared by Add and Update, so every name must appear in both SQL texts. The (object)
        /// casts give both arms of each conditional a common type so that DBNull can stand in for a
        /// missing value.
        /// </summary>
        private static void AddParameters(DbCommand command, WcfDevice device)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@serialNumber", SqlDbType.Char, device.SerialNumber));
            command.Parameters.Add(DalFactory.GetDbParameter("@softwareVersion", SqlDbType.NVarChar, device.SoftwareVersion));
            command.Parameters.Add(DalFactory.GetDbParameter("@lastConnect", SqlDbType.DateTime, device.LastConnect == null ? (object) DBNull.Value : device.LastConnect));
            command.Parameters.Add(DalFactory.GetDbParameter("@inventoryLocationID", SqlDbType.Int, device.InventoryLocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, device.ToolId == null ? (object) DBNull.Value : device.ToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@detectionTolerance", SqlDbType.Int, device.DetectionTolerance));
            command.Parameters.Add(DalFactory.GetDbParameter("@pcInfo", SqlDbType.NVarChar, device.PcInfo ?? (object) DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@osVersion", SqlDbType.NVarChar, device.OsVersion ?? (object) DBNull.Value));
            command.Parameters.Add(DalFactory.GetDbParameter("@hwInfo", SqlDbType.NVarChar, device.HwInfo ?? (object) DBNull.Value));
        }

        /// <summary>
        /// The inner joins keep only devices whose location is active, whose tool exists and whose
        /// location descends from filterLocationId in the closure table.
        /// COUNT(d.InventoryLocationID) counts those joined rows, while COUNT(ts.StatusID) counts
        /// only rows where the left join found a DeviceOffline status. For example, 10 joined rows
        /// of which 3 matched a status give (7, 3) as (online, offline).
        /// </summary>
        public Tuple<int, int> GetDevicesOnlineOffline(int filterLocationId)
        {
            var sql = $@"
SELECT
  COUNT(d.InventoryLocationID)
 ,COUNT(ts.StatusID)
FROM Devices d
 INNER JOIN Locations loc ON loc.ID = d.InventoryLocationID
 INNER JOIN Tools t ON t.ID = d.ToolID
 INNER JOIN LocationsClosure tree ON tree.Descendant = d.InventoryLocationID
 LEFT JOIN ToolStatus ts ON (ts.ToolID = d.ToolID AND ts.StatusID = @offlineStatusID)
WHERE
 loc.Deactivated = 0 AND tree.Ancestor = @filterLocationID
";

            using (var command = DalFactory.GetDbCommand(sql, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@filterLocationID", SqlDbType.Int, filterLocationId));
                command.Parameters.Add(DalFactory.GetDbParameter("@offlineStatusID", SqlDbType.Int, (int)ToolStatuses.DeviceOffline));

                using (var reader = command.ExecuteReader())
                {
                    // An aggregate without GROUP BY yields a single row even when nothing matches
                    // (both counts are then 0), so the else branch is a fallback.
                    if (reader.Read())
                    {
                        int deviceTotalCount = Convert.ToInt32(reader[0]);
                        int deviceOfflineCount = Convert.ToInt32(reader[1]);

                        // NOTE: devices count can technically exceed the number of active devices in the database.
                        // This should not normally occur but doing so is a simple way to indicate to the user that
                        // this value should be treated with caution. Effectively, this is an absolute upper limit.
                        return new Tuple<int, int>(deviceTotalCount - deviceOfflineCount, deviceOfflineCount);
                    }
                    else
                        return new Tuple<int, int>(0, 0);
                }
            }
        }

        /// <summary>
        /// Used by the database and web client to update information about the devices and where is is running
        /// </summary>           
        public static void UpdateEquipmentInformation(DbConnectionStringBuilder dbConnectionString, WcfDevice device, Func<string> getPcInformation = null, Func<string> getOsInformation = null, Func<string> getHwInformation = null)
        {
            // Captured by the local function below and set whenever any of the three fields gets a
            // new value; it decides whether the database is touched at all.
            bool updateRequired = false;

            // Returns the value to store. An equal, non-empty read returns the stored value
            // unchanged. An empty read keeps an already-prefixed stored value, turns an empty
            // stored value into the bare prefix, and otherwise prefixes the stored text. For
            // example, stored "Win10" and an empty read give "{Read Blocked} Win10".
            string CheckForChange(Func<string> getCurrentInfo, string storedInfo, string logText, int maxLength)
            {
                // Check to see if the currrent info is different from the store info. If it is then update the database.
                // if it is in error status that makes storeInfo not equal. So capture the old warning before calling
                // getCurrentInfo.
                var readBlockedPrefix = "{Read Blocked}";

                var currentInfo = getCurrentInfo();
                // Every read is logged, including unchanged and empty ones.
                Common.Log.Write(logText + ": " + currentInfo);

                if (string.IsNullOrEmpty(currentInfo))
                {
                    if (storedInfo?.StartsWith(readBlockedPrefix) == true)
                    {
                        return storedInfo;
                    }
                    else if (string.IsNullOrEmpty(storedInfo))
                    {
                        currentInfo = readBlockedPrefix;
                    }
                    else
                    {
                        currentInfo = readBlockedPrefix + " " + storedInfo;
                    }
                }
                else if (currentInfo == storedInfo)
                {
                    return storedInfo;
                }

                // truncate the current info if it is longer than the database column permits
                if (currentInfo.Length > maxLength)
                {
                    // Truncation happens after the equality check, so a read longer than maxLength
                    // whose cut-down form equals the stored value still marks an update.
                    currentInfo = currentInfo.Substring(0, maxLength);
                }

                // Reached for every changed value, including one newly marked as blocked.
                updateRequired = true;
                return currentInfo;
            }


            // A null delegate skips that field entirely: the device value stays as it is and
            // updateRequired is unaffected.
            if (getPcInformation != null)
            {
                device.PcInfo = CheckForChange(getPcInformation, device.PcInfo, "Info read from pc", Validators.WcfDeviceValidator.DEVICE_PCINFO_MAX_LENGTH);
            }

            if (getOsInformation != null)
            {
                device.OsVersion = CheckForChange(getOsInformation, device.OsVersion, "Info read from OS", Validators.WcfDeviceValidator.DEVICE_OSVERSION_MAX_LENGTH);
            }

            if (getHwInformation != null)
            {
                device.HwInfo = CheckForChange(getHwInformation, device.HwInfo, "Info read from hardware", Validators.WcfDeviceValidator.DEVICE_HWINFO_MAX_LENGTH);
            }

            if (updateRequired)
            {
                // The connection is opened only when something changed and is disposed when the
                // using block ends.
                using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    dbConnection.Open();

                    // Update relies on COALESCE, so fields that CheckForChange left as null are
                    // not cleared in the database.
                    new DeviceDb(dbConnection).Update(device);

                    // The timestamp is taken in UTC, and the pending update is tied to the
                    // device's inventory location.
                    var pendingUpdate = new WcfPendingUpdate
                    {
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = device.InventoryLocationId,
                        UpdateType = PendingUpdateTypes.Device
                    };

                    // Runs on the same connection only after the device row has been written.
                    new PendingUpdateDb(dbConnection).UpdateForDevice(pendingUpdate);
                }
            }
        }
    }
}
