/*
 * Builds four temporary tables of issued-tool rows on one open connection, hands them to a
 * caller's action, and drops them again when the instance is disposed. The constructor first fills
 * two system-wide tables from IssuedTools. It then fills two location-filtered tables from those
 * first two, so the order of creation matters. The query-text methods return SQL that reads these
 * tables. That SQL only works on the same connection and before Dispose runs. Both ExecuteAction
 * overloads hold one static lock, so only one such scope is open at a time in this process.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Database.Update
{
    /// <summary>
    /// Owns the temp tables for its lifetime. Construction creates them, Dispose drops them, and
    /// the query strings in between refer to them by the name fields below.
    /// </summary>
    public class BasicIssuedToolTempDb : IDisposable
    {
        /// <summary>
        /// The connection every create, insert and drop runs on. The class opens it in the first
        /// ExecuteAction overload; otherwise the caller must pass it in already usable.
        /// </summary>
        protected readonly DbConnection mDbConnection;
        /// <summary>
        /// Static, so it is shared by every instance and both ExecuteAction overloads. Two scopes
        /// never build or drop the same fixed table names at once.
        /// </summary>
        protected static readonly object mLockObject = new object();

        /// <summary>
        /// Full prefixed name used in SQL text; it pairs with the unprefixed constant passed to
        /// CreateBasicTempTable.
        /// </summary>
        public readonly string ISSUED_SYSTEM_TEMP_TABLE_NAME = DalFactory.TEMP_TABLE_PREFIX + ISSUED_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX;
        private const string ISSUED_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX = "IssuedSystemTemp";

        public readonly string OUTOFBOX_SYSTEM_TEMP_TABLE_NAME = DalFactory.TEMP_TABLE_PREFIX + OUTOFBOX_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX;
        private const string OUTOFBOX_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX = "OutOfBoxSystemTemp";

        public readonly string ISSUED_FILTERED_TEMP_TABLE_NAME = DalFactory.TEMP_TABLE_PREFIX + ISSUED_FILTERED_TEMP_TABLE_NAME_NO_PREFIX;
        private const string ISSUED_FILTERED_TEMP_TABLE_NAME_NO_PREFIX = "IssuedFilteredTemp";

        public readonly string OUTOFBOX_FILTERED_TEMP_TABLE_NAME = DalFactory.TEMP_TABLE_PREFIX + OUTOFBOX_FILTERED_TEMP_TABLE_NAME_NO_PREFIX;
        private const string OUTOFBOX_FILTERED_TEMP_TABLE_NAME_NO_PREFIX = "OutOfBoxFilteredTemp";

        // Make sure the same database connection is used for the entire operation
        public static void ExecuteAction(DbConnectionStringBuilder dbConnectionString, int filterLocationId, Action<DbConnection, BasicIssuedToolTempDb> theAction)
        {
            lock (mLockObject)
            {
                // The connection is disposed after the temp-table scope closes, because the using
                // blocks are nested. Dispose's DROP statements therefore still run on an open
                // connection.
                using (var cnn = DalFactory.GetDbConnection(dbConnectionString))
                {
                    // Must be open before the constructor runs, because the constructor executes
                    // CREATE and INSERT commands on it at once.
                    cnn.Open();
                    using (var issuedToolTempDb = new BasicIssuedToolTempDb(cnn, filterLocationId))
                    {
                        // Runs inside both using blocks, so the tables exist for the whole call.
                        // They are dropped when it returns or throws.
                        theAction(cnn, issuedToolTempDb);
                    }
                }
            }
        }

        /// <summary>
        /// Uses a connection the caller owns; it is neither opened nor closed here, only used to
        /// create and later drop the tables.
        /// </summary>
        public static void ExecuteAction(DbConnection dbConnection, int filterLocationId, Action<BasicIssuedToolTempDb> theAction)
        {
            lock (mLockObject)
            {
                using (var issuedToolTempDb = new BasicIssuedToolTempDb(dbConnection, filterLocationId))
                {
                    theAction(issuedToolTempDb);
                }
            }
        }

        /// <summary>
        /// Private, so instances come only from ExecuteAction and always run under the lock and
        /// inside a using block.
        /// </summary>
        private BasicIssuedToolTempDb(DbConnection dbConnection, int filterLocationId)
        {
            mDbConnection = dbConnection;
            // Creates and fills the tables straight away, so any query method can be used as soon
            // as the object exists.
            CreateTempTables(filterLocationId);
        }

        private void CreateTempTables(int filterLocationId)
        {
            // Each IssuedTools row with a matching Tools row gets Quantity 1.0. A later
            // SUM(Quantity) is then a row count.
            CreateBasicTempTable(ISSUED_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX, @"
                    -- ISSUED_SYSTEM_TEMP_TABLE
                    SELECT
                       issued.EmployeeID
                      ,issued.ToolID
                      ,issued.LocationID
                      ,t.HomeLocationID
                      ,t.DeviceLocationID
                      ,1.0 AS Quantity
                    FROM IssuedTools issued
                    INNER JOIN Tools t ON t.ID = issued.ToolID
                    WHERE
                    issued.ToolID NOT IN
                     (
                       SELECT
                          ts.ToolID
                       FROM ToolStatus ts
                       INNER JOIN StatusTypes st ON st.ID = ts.StatusID
                       WHERE st.HideIssuedTool = 1
                    )
                    -- ISSUED_SYSTEM_TEMP_TABLE END
                    ");

            // Uses the same subquery as the table above, but with IN instead of NOT IN. Tools
            // whose status has HideIssuedTool = 1 land here and stay out of the issued table.
            CreateBasicTempTable(OUTOFBOX_SYSTEM_TEMP_TABLE_NAME_NO_PREFIX, @"
                    -- OUTOFBOX_SYSTEM_TEMP_TABLE
                    SELECT
                       issued.EmployeeID
                      ,issued.ToolID
                      ,issued.LocationID
                      ,t.HomeLocationID
                      ,t.DeviceLocationID
                      ,1.0 AS Quantity
                    FROM IssuedTools issued
                    INNER JOIN Tools t ON t.ID = issued.ToolID
                    WHERE
                    issued.ToolID IN
                     (
                       SELECT
                          ts.ToolID
                       FROM ToolStatus ts
                       INNER JOIN StatusTypes st ON st.ID = ts.StatusID
                       WHERE st.HideIssuedTool = 1
                    )
                    -- OUTOFBOX_SYSTEM_TEMP_TABLE END
                    ");

            // Must run after the issued system table is filled, because it selects from it. A row
            // is kept if either its home location or its issued location is a descendant of the
            // filter location. Example: filter 3, HomeLocationID 7, LocationID 12; the row stays
            // if LocationsClosure holds (Ancestor 3, Descendant 7) or (Ancestor 3, Descendant 12).
            CreateBasicTempTable(ISSUED_FILTERED_TEMP_TABLE_NAME_NO_PREFIX, @"
                    -- ISSUED_FILTERED_TEMP_TABLE
                    SELECT
                       issued.EmployeeID
                      ,issued.ToolID
                      ,issued.LocationID
                      ,issued.HomeLocationID
                      ,issued.DeviceLocationID
                      ,issued.Quantity
                    FROM " + ISSUED_SYSTEM_TEMP_TABLE_NAME + @" issued
                    WHERE
                    (
                      issued.HomeLocationID IN
                      (
                        Select Descendant
                         FROM LocationsClosure tree
                         WHERE tree.Ancestor = @filterlocationID
                      )
                      OR
                      issued.LocationID IN
                      (
                        Select Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = @filterlocationID
                      )
                    )
                    -- ISSUED_FILTERED_TEMP_TABLE END
                    ", DalFactory.GetDbParameter("@filterlocationID", SqlDbType.Int, filterLocationId));

            // Applies the same location filter to the out-of-box system table, so that table must
            // already exist and be filled.
            CreateBasicTempTable(OUTOFBOX_FILTERED_TEMP_TABLE_NAME_NO_PREFIX, @"
                    -- OUTOFBOX_FILTERED_TEMP_TABLE
                    SELECT
                       issued.EmployeeID
                      ,issued.ToolID
                      ,issued.LocationID
                      ,issued.HomeLocationID
                      ,issued.DeviceLocationID
                      ,issued.Quantity
                    FROM " + OUTOFBOX_SYSTEM_TEMP_TABLE_NAME + @" issued
                    WHERE
                    (
                      issued.HomeLocationID IN
                      (
                        Select Descendant
                         FROM LocationsClosure tree
                         WHERE tree.Ancestor = @filterlocationID
                      )
                      OR
                      issued.LocationID IN
                      (
                        Select Descendant
                        FROM LocationsClosure tree
                        WHERE tree.Ancestor = @filterlocationID
                      )
                    )
                    -- OUTOFBOX_FILTERED_TEMP_TABLE END
                    ", DalFactory.GetDbParameter("@filterlocationID", SqlDbType.Int, filterLocationId));
        }

        /// <summary>
        /// Two steps. It creates a table with the fixed six-column layout, then inserts the given
        /// SELECT into it. Every insertQuery must return those six columns in that order. The
        /// optional parameter is attached only to the insert.
        /// </summary>
        private void CreateBasicTempTable(string tableNameNoPrefix, string insertQuery, DbParameter parameter = null)
        {
            // Built from DalFactory.CREATE_TEMP_TABLE plus the bare name. The insert below and the
            // public name fields instead write TEMP_TABLE_PREFIX plus the bare name.
            using (var command = DalFactory.GetDbCommand(DalFactory.CREATE_TEMP_TABLE + tableNameNoPrefix 
                + @"
                    (
                        EmployeeID int,
                        ToolID int,
                        LocationID int,
                        HomeLocationID int,
                        DeviceLocationID int,
                        Quantity decimal
                    );", mDbConnection))
            {
                command.ExecuteNonQuery();
            }

            using (var command = DalFactory.GetDbCommand("INSERT INTO " + DalFactory.TEMP_TABLE_PREFIX + tableNameNoPrefix
            + @"
                        (EmployeeID,ToolID, LocationID, HomeLocationID, DeviceLocationID, Quantity)
                        " + insertQuery + ";"
            , mDbConnection))
            {
                // Only the filtered tables pass a parameter; the system-table queries have none.
                if (parameter != null)
                {
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// One row per device inventory location. A temp row joins a device when either its
        /// DeviceLocationID or its LocationID equals that location. If both equal it, the OR still
        /// yields one join row, so the row counts once. Devices with no matching rows get 0 from
        /// COALESCE, and COUNT(DISTINCT) ignores the NULL EmployeeID.
        /// </summary>
        public string DeviceIssuedCountQuery()
        {
            return @"
                -- DeviceIssuedCountQuery
                SELECT
                  dev.InventoryLocationID
                 ,COALESCE(SUM(fi.Quantity),0) AS issuedCount
                 ,COUNT(DISTINCT fi.EmployeeID) AS employeesWithIssuedCount
                FROM Devices dev
                INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
                LEFT JOIN " + ISSUED_SYSTEM_TEMP_TABLE_NAME + @" fi ON fi.DeviceLocationID = loc.ID OR fi.LocationID = loc.ID
                GROUP BY dev.InventoryLocationID
                -- DeviceIssuedCountQuery END
                ";
        }

        /// <summary>
        /// Same shape as DeviceIssuedCountQuery, but it sums the out-of-box system table and has no
        /// employee count.
        /// </summary>
        public string DeviceOutOfBoxToolQuery()
        {
            return @"
                -- DeviceOutOfBoxToolQuery
                SELECT
                  dev.InventoryLocationID
                 ,COALESCE(SUM(fi.Quantity),0) AS issuedCount
                FROM Devices dev
                INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
                LEFT JOIN " + OUTOFBOX_SYSTEM_TEMP_TABLE_NAME + @" fi ON fi.DeviceLocationID = loc.ID OR fi.LocationID = loc.ID
                GROUP BY dev.InventoryLocationID
                -- DeviceOutOfBoxToolQuery END
                ";
        }

        /// <summary>
        /// Reads base tables only, not temp tables. It counts ToolStatus rows, not tools: a tool
        /// with two alerting statuses adds 2. Because the joins are INNER, devices with no alerts
        /// produce no row at all.
        /// </summary>
        public string DeviceAlertsToolCountQuery()
        {
            return @"
                -- DeviceAlertsToolCountQuery
                SELECT
                  dev.InventoryLocationID
                  ,COUNT(ts.StatusID) AS alertCount
                FROM Devices dev
                INNER JOIN Locations loc ON loc.ID = dev.InventoryLocationID
                INNER JOIN Tools t ON t.DeviceLocationID = loc.ID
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
                -- DeviceAlertsToolCountQuery END
                ";
        }

        /// <summary>
        /// Counts alert statuses for filtered issued tools whose issued location is this device's
        /// inventory location but differs from the tool's own device location. Example: a tool with
        /// DeviceLocationID 5 issued at device location 9 counts toward device 9, not device 5.
        /// </summary>
        public string DeviceDropOffAlertsToolCountQuery()
        {
            return @"
                -- DeviceDropOffAlertsToolCountQuery
                SELECT
                  dev.InventoryLocationID
                  ,COUNT(ts.StatusID) AS alertCount
                FROM Devices dev
                INNER JOIN " + ISSUED_FILTERED_TEMP_TABLE_NAME + @" fi ON fi.LocationID = dev.InventoryLocationID AND fi.DeviceLocationID <> fi.LocationID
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
                GROUP BY dev.InventoryLocationID
                -- DeviceDropOffAlertsToolCountQuery END
                ";
        }

        /// <summary>
        /// IF EXISTS lets the drop run even when one of the tables is already gone.
        /// </summary>
        public void Dispose()
        {
            using (var cmd = DalFactory.GetDbCommand(
                @"
                DROP TABLE IF EXISTS " + ISSUED_SYSTEM_TEMP_TABLE_NAME + @";
                DROP TABLE IF EXISTS " + ISSUED_FILTERED_TEMP_TABLE_NAME + @";
                DROP TABLE IF EXISTS " + OUTOFBOX_SYSTEM_TEMP_TABLE_NAME + @";
                DROP TABLE IF EXISTS " + OUTOFBOX_FILTERED_TEMP_TABLE_NAME + @";
                ", mDbConnection))
            {
                cmd.ExecuteNonQuery();
            }
        }
    }
}
