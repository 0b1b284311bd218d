/*
 * Stores and reads the PendingUpdates queue on one connection. Each row names an update type, an
 * update ID, a secondary ID, a tool and a target location, stamped with TimeUpdated. The write
 * paths act as upserts: they first set the new TimeUpdated on rows that already match, then insert
 * only the missing ones. They do this for every active device location, for one location, or for a
 * list staged through a temporary table that the bulk Add fills. All readers go through
 * ExtractFromDataReader, so every SELECT must return the seven columns it reads by name. Lower
 * UpdateType values are read first as higher priority, and Delete removes a row only while its
 * TimeUpdated still matches the caller's copy.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class PendingUpdateDb
    {
        /// <summary>
        /// Supplied by the caller and used by every command in the class; nothing here opens,
        /// closes or disposes it.
        /// </summary>
        private readonly DbConnection mDbConnection;

        public PendingUpdateDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        // Returns the number of rows affected
        public int UpdateForActiveDevices(WcfPendingUpdate pendingUpdate)
        {
            // The first statement sets the new TimeUpdated on every existing row for this update
            // type and ID, at any location. The second adds one row per device whose inventory
            // location is not deactivated and has no row for this type and ID yet; the LEFT JOIN
            // with pu.UpdateType IS NULL keeps only those locations. Example: three active device
            // locations with one already queued give one updated row and two inserted rows.
            const string QUERY = "UPDATE PendingUpdates\r\n" +
                "                SET TimeUpdated = @timeUpdated\r\n" +
                "                WHERE UpdateType = @updateType AND UpdateId = @updateId;\r\n" + "\r\n" +
                "            INSERT INTO PendingUpdates(UpdateType, UpdateId, SecondaryId, ToolId, LocationId, TimeUpdated)\r\n" +
                "                SELECT @updateType, @updateId, @secondaryId, @toolId, Devices.InventoryLocationID, @timeUpdated\r\n" +
                "                FROM Devices INNER JOIN Locations ON Devices.InventoryLocationID = Locations.ID\r\n" +
                "                LEFT JOIN PendingUpdates pu ON pu.UpdateType = @updateType AND pu.UpdateId = @updateId AND pu.LocationId = Devices.InventoryLocationID\r\n" +
                "                WHERE Locations.Deactivated = 0 AND pu.UpdateType IS NULL;\r\n" +
                "            ";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                // AddParameters also binds @locationId, which this query leaves unused because the
                // locations come from Devices.
                AddParameters(command, pendingUpdate);
                // The count is the one reported for the whole two-statement batch, so it covers
                // updated and inserted rows together.
                return command.ExecuteNonQuery();
            }
        }

        public void UpdateForDevice(WcfPendingUpdate pendingUpdate)
        {
            // Upsert for one location, keyed on all five identifying columns. Matching rows get
            // the new TimeUpdated, and a row is inserted only when none with the same type, ID,
            // secondary ID, tool and location exists. A row that differs only in SecondaryId or
            // ToolId therefore becomes a separate queue entry.
            const string QUERY = "UPDATE PendingUpdates\r\n" +
                "                SET TimeUpdated = @timeUpdated\r\n" +
                "                WHERE UpdateType = @updateType AND UpdateId = @updateId AND ToolId = @toolId AND LocationId = @locationId AND SecondaryId = @secondaryId;\r\n" + "\r\n" +

                "            INSERT INTO PendingUpdates(UpdateType, UpdateId, SecondaryId, ToolId, LocationId, TimeUpdated)\r\n" +
                "                SELECT @updateType, @updateId, @secondaryId, @toolId, @locationId, @timeUpdated\r\n" +
                "                    WHERE NOT EXISTS(\r\n" +
                "                SELECT 1 FROM PendingUpdates\r\n" +
                "                    WHERE UpdateType = @updateType AND UpdateId = @updateId AND LocationId = @locationId" +
                              " AND ToolId = @toolId AND SecondaryId = @secondaryId);";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                AddParameters(command, pendingUpdate);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Batch form of the single-location upsert. The list is staged in a temporary table, and
        /// matching PendingUpdates rows all get the one timeUpdated passed in. Missing rows are
        /// inserted with each item's own TimeUpdated, and then the staging table is dropped. The
        /// create, fill, merge and drop steps must run in this order on mDbConnection.
        /// </summary>
        public void UpdateForDevice(List<WcfPendingUpdate> pendingUpdates, DateTime timeUpdated)
        {
            const string TEMP_TABLE = "TempPendingUpdates";
            // CREATE_TEMP_TABLE supplies the text of the create statement, while the later steps
            // address the table through this prefixed name, so both must resolve to the same
            // table.
            string tableName = DalFactory.TEMP_TABLE_PREFIX + TEMP_TABLE;

            using (DbCommand command = DalFactory.GetDbCommand(
                "\r\n                " + DalFactory.CREATE_TEMP_TABLE + TEMP_TABLE + @"
                (
	                UpdateType				int			NOT NULL,
	                UpdateID				int			NOT NULL,
                    SecondaryID             int         NOT NULL,
                    ToolID	    			int			NOT NULL,
	                LocationID				int			NOT NULL,
	                TimeUpdated				datetime	NOT NULL
                );
            ", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
            // Reuses the bulk Add with the staging table as its target, so the staging columns
            // must match the DataTable built there.
            Add(pendingUpdates, tableName);

            // Both statements match on all five identifying columns, the same key the
            // single-location overload uses.
            using (DbCommand command = DalFactory.GetDbCommand(
                " UPDATE PendingUpdates\r\n" +
                "                    SET TimeUpdated = @timeUpdated\r\n" +
                "                WHERE EXISTS (\r\n" +
                "                    SELECT 1 FROM " + tableName + @"
                    WHERE
                        PendingUpdates.UpdateType = " + tableName + ".UpdateType \r\n" +
                "                        AND PendingUpdates.UpdateId = " + tableName + ".UpdateId\r\n" +
                "                        AND PendingUpdates.SecondaryId = " + tableName + ".SecondaryId\r\n" +
              "                        AND PendingUpdates.ToolId = " + tableName + ".ToolId \r\n" +
              "                        AND PendingUpdates.LocationId = " + tableName + ".LocationId);\r\n" +

                "\r\n                INSERT INTO PendingUpdates(UpdateType, UpdateID, SecondaryId, ToolID, LocationID, TimeUpdated)\r\n" +
                "                    SELECT UpdateType, UpdateId, SecondaryId, ToolId, LocationId, TimeUpdated FROM " + tableName + @"
                    WHERE NOT EXISTS(
                        SELECT 1 FROM PendingUpdates
                        WHERE
                            PendingUpdates.UpdateType = " + tableName + ".UpdateType \r\n" +
                "                            AND PendingUpdates.UpdateId = " + tableName + ".UpdateId\r\n" +
                "                            AND PendingUpdates.SecondaryId = " + tableName + ".SecondaryId\r\n" +
              "                            AND PendingUpdates.ToolId = " + tableName + ".ToolId \r\n" +
              "                            AND PendingUpdates.LocationId = " + tableName + ".LocationId);", mDbConnection))
            {
                // Only the UPDATE reads this parameter; the INSERT takes TimeUpdated from the
                // staged rows.
                command.Parameters.Add(DalFactory.GetDbParameter("@timeUpdated", System.Data.SqlDbType.DateTime, timeUpdated));
                command.ExecuteNonQuery();
            }
            // Dropped once the merge has run, so the next call can create a table under the same
            // name again.
            using (DbCommand command = DalFactory.GetDbCommand("DROP TABLE " + tableName + ";", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Add(WcfPendingUpdate item)
        {
            // Unlike the UpdateForDevice overloads, this does not look for an existing matching
            // row before inserting, and it leaves the ID column to the database.
            const string QUERY = @"INSERT INTO PendingUpdates
            (
                UpdateType,
                UpdateID,
                SecondaryId,
                ToolID,
                LocationID,
                TimeUpdated
            )
            VALUES
            (
                @updateType,
                @updateId,
                @secondaryId,
                @toolId,
                @locationId,
                @timeUpdated
            )";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                AddParameters(command, item);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk path used by callers directly and by the staging step of UpdateForDevice; tableName
        /// defaults to the live queue. Rows keep list order and carry each item's own TimeUpdated.
        /// An empty list still sends an empty table to BulkInsert.
        /// </summary>
        public void Add(List<WcfPendingUpdate> tools, string tableName = "PendingUpdates")
        {
            // Column names and order follow the PendingUpdates and staging table layouts and leave
            // out ID.
            using (System.Data.DataTable dt = new System.Data.DataTable())
            {
                dt.Columns.Add("UpdateType", typeof(int));
                dt.Columns.Add("UpdateID", typeof(int));
                dt.Columns.Add("SecondaryId", typeof(int));
                dt.Columns.Add("ToolID", typeof(int));
                dt.Columns.Add("LocationID", typeof(int));
                dt.Columns.Add("TimeUpdated", typeof(DateTime));

                for (int i = 0; i < tools.Count; ++i)
                    dt.Rows.Add(tools[i].UpdateType, tools[i].UpdateId,  tools[i].SecondaryId, tools[i].ToolId, tools[i].LocationId, tools[i].TimeUpdated);

                DalFactory.BulkInsert(mDbConnection, tableName, dt);
            }
        }

        /// <summary>
        /// Binds all six values for each single-row command, whether or not the query text uses
        /// each one. UpdateType is cast to its int value to match the Int parameter type.
        /// </summary>
        private void AddParameters(DbCommand command, WcfPendingUpdate pendingUpdate)
        {
            command.Parameters.Add(DalFactory.GetDbParameter("@updateType", System.Data.SqlDbType.Int, (int)pendingUpdate.UpdateType));
            command.Parameters.Add(DalFactory.GetDbParameter("@updateId", System.Data.SqlDbType.Int, pendingUpdate.UpdateId));
            command.Parameters.Add(DalFactory.GetDbParameter("@secondaryId", System.Data.SqlDbType.Int, pendingUpdate.SecondaryId));
            command.Parameters.Add(DalFactory.GetDbParameter("@toolId", System.Data.SqlDbType.Int, pendingUpdate.ToolId));
            command.Parameters.Add(DalFactory.GetDbParameter("@locationId", System.Data.SqlDbType.Int, pendingUpdate.LocationId));
            command.Parameters.Add(DalFactory.GetDbParameter("@timeUpdated", System.Data.SqlDbType.DateTime, pendingUpdate.TimeUpdated));
        }

        /// <summary>
        /// Returns every queued row for the location in no set order, or an empty list when there
        /// are none.
        /// </summary>
        public List<WcfPendingUpdate> GetListByLocationId(int locationId)
        {
            const string QUERY = @"SELECT * FROM PendingUpdates WHERE LocationID = @targetLocationId";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId",
                    System.Data.SqlDbType.Int, locationId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<WcfPendingUpdate> list = new List<WcfPendingUpdate>();
                    while (reader.Read())
                        list.Add(ExtractFromDataReader(reader));
                    return list;
                }
            }
        }

        /// <summary>
        /// Returns every queued row for the tool across all locations, or an empty list when there
        /// are none.
        /// </summary>
        public List<WcfPendingUpdate> GetAllUpdatesForToolID(int toolID)
        {
            const string QUERY = @"SELECT * FROM PendingUpdates WHERE ToolID = @targetToolId";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetToolId",
                    System.Data.SqlDbType.Int, toolID));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<WcfPendingUpdate> updates = new List<WcfPendingUpdate>();
                    while (reader.Read())
                        updates.Add(ExtractFromDataReader(reader));
                    return updates;
                }
            }
        }

        public List<WcfPendingUpdate> GetByTypeForLocationWithLimit(PendingUpdateTypes targetType, int locationId, int limit)
        {
            const string QUERY_BASE = @"* FROM PendingUpdates WHERE UpdateType = @targetType AND LocationID = @targetLocationId";

            // SelectTop combines the base text, which starts after SELECT, with the limit. With no
            // ORDER BY, the database decides which rows fill the limit.
            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(QUERY_BASE,
                                                    limit.ToString()), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetType",
                    System.Data.SqlDbType.Int, targetType));
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId",
                    System.Data.SqlDbType.Int, locationId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<WcfPendingUpdate> list = new List<WcfPendingUpdate>();
                    while (reader.Read())
                        list.Add(ExtractFromDataReader(reader));
                    return list;
                }
            }
        }

        /// <summary>
        /// Across all locations, the lowest UpdateType value counts as most urgent; returns null
        /// when the queue is empty. Rows tied on type come back in no set order.
        /// </summary>
        public WcfPendingUpdate GetTopPriority()
        {
            const string QUERY_BASE = @"* FROM PendingUpdates ORDER BY UpdateType ASC";

            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(QUERY_BASE, "1"), mDbConnection))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        return ExtractFromDataReader(reader);
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the top priority for the location. When remote tool request, refine.
        /// </summary>
        public WcfPendingUpdate GetTopPriorityByLocationId(int locationId)
        {
            // First pass: the lowest-type row at this location, with no filter on type.
            var update = GetTopPriorityByLocationIdBase(locationId);

            // If the priority is a remote request, get remote types only (otherwise will block)
            if (update != null && update.UpdateType.IsRemoteRequestType())
            {
                // Remote request types are served oldest-first from the remote type range instead
                // of in type order.
                return GetTopPriorityRemoteTypeByLocationId(locationId);
            }
            else
            {
                return update;
            }
        }

        /// <summary>
        /// Gets the remote type top priority for the location.
        /// </summary>
        public WcfPendingUpdate GetTopPriorityRemoteTypeByLocationId(int locationId)
        {
            // The range bounds are formatted in as the int values of RequestStatusUpdateAll and
            // RequestStatusUpdateTimeIn, so any type whose value lies between them counts here,
            // and changing those enum values changes the filter. Within the range the row with the
            // oldest TimeUpdated wins; returns null if none exists.
            const string QUERY_BASE = @"* FROM PendingUpdates WHERE LocationID = @targetLocationId 
                    AND UpdateType <= {0} AND UpdateType >= {1}
                    ORDER BY TimeUpdated ASC";

            var query = string.Format(QUERY_BASE, (int)PendingUpdateTypes.RequestStatusUpdateAll,
                                            (int)PendingUpdateTypes.RequestStatusUpdateTimeIn);

            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(query, "1"), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId",
                                                                System.Data.SqlDbType.Int, locationId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        return ExtractFromDataReader(reader);
                    return null;
                }
            }
        }

        private WcfPendingUpdate GetTopPriorityByLocationIdBase(int locationId)
        {
            // Names the seven columns that ExtractFromDataReader reads instead of using *.
            const string QUERY_BASE = @"ID,UpdateType,UpdateID,SecondaryId,ToolID,LocationID,TimeUpdated FROM PendingUpdates WHERE LocationID = @targetLocationId ORDER BY UpdateType ASC";

            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(QUERY_BASE, "1"), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId",
                                                                System.Data.SqlDbType.Int, locationId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                        return ExtractFromDataReader(reader);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the next most high-priority updates for the given location.
        /// </summary>
        public List<WcfPendingUpdate> GetTopPriorityByLocationIdBatched(int locationId, int batchSize)
        {
            // Same ordering as the single-row lookup, returning up to batchSize rows. A batch can
            // mix several update types, lowest first.
            const string QUERY_BASE = @"ID,UpdateType,UpdateID,SecondaryId,ToolID,LocationID,TimeUpdated FROM PendingUpdates WHERE LocationID = @targetLocationId ORDER BY UpdateType ASC";
            
            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(QUERY_BASE, 
                                                batchSize.ToString()), mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetLocationId",
                                            System.Data.SqlDbType.Int, locationId));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    var items = new List<WcfPendingUpdate>();
                    while (reader.Read())
                    {
                        items.Add(ExtractFromDataReader(reader));
                    }
                    return items;
                }
            }
        }

        /// <summary>
        /// Reads the whole table into memory in one pass.
        /// </summary>
        public List<WcfPendingUpdate> GetListOfAll()
        {
            const string QUERY_BASE = @"SELECT * FROM PendingUpdates";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                using (DbDataReader reader = command.ExecuteReader())
                {
                    List<WcfPendingUpdate> list = new List<WcfPendingUpdate>();
                    while (reader.Read())
                        list.Add(ExtractFromDataReader(reader));
                    return list;
                }
            }
        }

        /// <summary>
        /// Only DefaultTool and MasterTool are accepted; any other type throws
        /// NotSupportedException from the private overload.
        /// </summary>
        public int GetMaxLocalId(PendingUpdateTypes type)
        {
            return GetMaxLocalId(type, false);
        }

        /// <summary>
        /// Returns the highest ToolID below the local reserved limit across every update type. The
        /// type passed on is ignored once allToolIdTypes is true.
        /// </summary>
        public int GetMaxLocalToolId()
        {
            return GetMaxLocalId(PendingUpdateTypes.Tool, true); // all ToolId types.  just pick one
        }

        /// <summary>
        /// Builds a MAX over the chosen column, limited to values below
        /// TableCreation.LOCAL_RESERVED_ID_LIMIT, and adds an UpdateType filter only in the
        /// per-type case. Example: MasterTool rows with UpdateIDs 4 and 9, plus one at or above the
        /// limit, give 9.
        /// </summary>
        private int GetMaxLocalId(PendingUpdateTypes type, bool allToolIdTypes)
        {
            string field;
            string typeAppend;

            if(allToolIdTypes)
            {
                field = "ToolID";
                typeAppend = string.Empty;
            }
            else if(type == PendingUpdateTypes.DefaultTool || type == PendingUpdateTypes.MasterTool)
            {
                field = "UpdateID";
                typeAppend = "AND UpdateType = " + (int)type;
            }
            else
            {
                // Only DefaultTool and MasterTool have a per-type local id.
                throw new NotSupportedException();
            }

            // {1} repeats {0}, so the limit applies to the same column being maximised. In the
            // all-types case {3} is empty and the query ends at the limit.
            const string QUERY_BASE = @"SELECT MAX({0}) FROM PendingUpdates WHERE {1} < {2} {3}";

            using (DbCommand cmd = DalFactory.GetDbCommand(string.Format(QUERY_BASE,
                                                                        field,
                                                                        field,
                                                                        TableCreation.LOCAL_RESERVED_ID_LIMIT,
                                                                        typeAppend),
                                                            mDbConnection))
            {
                object result = cmd.ExecuteScalar();

                // MAX over no rows yields NULL, which is returned here as 0.
                return Convert.IsDBNull(result) ? 0 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Matching on TimeUpdated as well as ID keeps any row that an upsert refreshed after the
        /// caller read it, and the call then returns false. Returns true only when exactly one row
        /// is removed.
        /// </summary>
        public bool Delete(WcfPendingUpdate pendingUpdate)
        {
            const string QUERY_BASE = @"DELETE FROM PendingUpdates WHERE ID = @targetId AND TimeUpdated = @updateTime";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId",
                    System.Data.SqlDbType.Int, pendingUpdate.ID));
                command.Parameters.Add(DalFactory.GetDbParameter("@updateTime",
                    System.Data.SqlDbType.DateTime, pendingUpdate.TimeUpdated));

                return command.ExecuteNonQuery() == 1;
            }
        }

        /// <summary>
        /// Removes every queued row for the tool at every location, whatever its type.
        /// </summary>
        public void DeleteAllForToolId(int toolId)
        {
            const string QUERY_BASE = @"DELETE FROM PendingUpdates WHERE ToolID = @toolId";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId",
                    System.Data.SqlDbType.Int, toolId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every queued row aimed at the location, whatever its type or tool.
        /// </summary>
        public void DeleteAllForTargetDeviceLocationId(int deviceLocationId)
        {
            const string QUERY_BASE = @"DELETE FROM PendingUpdates WHERE LocationID = @locationId";

            using (DbCommand command = DalFactory.GetDbCommand(QUERY_BASE, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@locationId",
                    System.Data.SqlDbType.Int, deviceLocationId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Delete all pending updates except device remote ones.  A bit hackish.
        /// </summary>
        public void DeleteAllExceptRemoteStatusChangesForToolId(int toolId)
        {
            // Keeps only the two remote status request types for the tool and removes every other
            // type for that tool. Their enum int values are formatted into the text instead of
            // being bound.
            const string QUERY_BASE = @"DELETE FROM PendingUpdates WHERE ToolID = @toolId 
                    AND UpdateType NOT IN ({0}, {1})";

            var query = string.Format(QUERY_BASE, (int)PendingUpdateTypes.ToolDeviceRemoteStatusInRequest,
                                    (int)PendingUpdateTypes.ToolDeviceRemoteStatusOutRequest);

            using (DbCommand command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@toolId",
                    System.Data.SqlDbType.Int, toolId));

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads by column name, so any query feeding it must return ID, UpdateType, UpdateID,
        /// SecondaryId, ToolID, LocationID and TimeUpdated, and a NULL in any of them makes Convert
        /// throw. UpdateType is cast from int without checking that the value is a defined enum
        /// member.
        /// </summary>
        private static WcfPendingUpdate ExtractFromDataReader(DbDataReader dr)
        {
            WcfPendingUpdate pendingUpdate = new WcfPendingUpdate();

            pendingUpdate.ID = Convert.ToInt32(dr["ID"]);
            pendingUpdate.UpdateType = (PendingUpdateTypes)(Convert.ToInt32(dr["UpdateType"]));
            pendingUpdate.UpdateId = Convert.ToInt32(dr["UpdateID"]);
            pendingUpdate.SecondaryId = Convert.ToInt32(dr["SecondaryId"]);
            pendingUpdate.ToolId = Convert.ToInt32(dr["ToolID"]);
            pendingUpdate.LocationId = Convert.ToInt32(dr["LocationID"]);
            pendingUpdate.TimeUpdated = Convert.ToDateTime(dr["TimeUpdated"]);

            return pendingUpdate;
        }
    }
}
