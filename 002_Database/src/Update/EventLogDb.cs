/*
 * Reads and writes rows of the EventLog table and turns them into display records for event
 * streams. Events come in through AddEventLog for one event, or through AddEventLogs and Add for
 * lists. Before an insert, helpers fill in missing home and parent locations. Depending on whether
 * the connection is a service database, they also fill either the tool's pocket drawer and ROI or
 * the tool process ID. Reads return raw WcfEventLog objects by batch, time range or ID range, or
 * EventDisplay objects with names joined onto each row; DisplaySelectQuery and the DISPLAY_
 * ordinal constants must list the same columns in the same order. The filter builders append a
 * location-tree filter or an object filter to a select, and ConvertWcfEventToDisplayEvent reuses
 * them to resolve names for an event object that need not be stored; other methods mark automation
 * progress, count, delete by ID or date, and report which kinds of pending data exist.
 */
using Database.DisplayClasses;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.Getters;

namespace Database.Update
{
    /// <summary>
    /// Every command is built on the connection passed to the constructor, and no method here opens
    /// or closes it. Getter and helper objects created along the way share that same connection.
    /// </summary>
    public class EventLogDb : IDbUpdaterBulk<WcfEventLog>
    {
        /// <summary>
        /// Shared by every query and by each getter or helper Db object created on demand: pocket,
        /// tool, employee, group, location tree and process history.
        /// </summary>
        private readonly DbConnection mDbConnection;
        /// <summary>
        /// Selects the enrichment path. When false, inserts look up the tool's pocket drawer and
        /// ROI. When true, HandleDeferredProcessLookup fills ProcessID instead. Parent location
        /// lookups run either way.
        /// </summary>
        private readonly bool mIsServiceDb;

        /// <summary>
        /// Column ordinals of the select built by DisplaySelectQuery, read by
        /// ExtractDisplayFromDataReader. They run from 0 to 39, so that select has 40 columns.
        /// Adding, removing or reordering a column there means renumbering these constants, and
        /// ConvertWcfEventToDisplayEvent also borrows some of their numeric values.
        /// </summary>
        private const int DISPLAY_EVENT_ID = 0;
        private const int DISPLAY_EVENT_TIME = 1;
        private const int DISPLAY_ACTION_ID = 2;
        private const int DISPLAY_TOOL_ID = 3;
        private const int DISPLAY_PART_NUMBER = 4;
        private const int DISPLAY_PART_NAME = 5;
        private const int DISPLAY_DRAWER = 6;
        private const int DISPLAY_ROI_ID = 7;
        private const int DISPLAY_LOC_SOURCE_ID = 8;
        private const int DISPLAY_LOC_SOURCE_NAME = 9;
        private const int DISPLAY_LOC_DEST_ID = 10;
        private const int DISPLAY_LOC_DEST_NAME = 11;
        private const int DISPLAY_LOC_GEN_ID = 12;
        private const int DISPLAY_LOC_GEN_NAME = 13;
        private const int DISPLAY_WORK_ORDER = 14;
        private const int DISPLAY_PARENT_AFF_EMP_ID = 15;
        private const int DISPLAY_PARENT_SRC_LOC_ID = 16;
        private const int DISPLAY_PARENT_DST_LOC_ID = 17;
        private const int DISPLAY_EMPLOYEE_ID = 18;
        private const int DISPLAY_EMPLOYEE_NAME = 19;
        private const int DISPLAY_AFFECTED_ID = 20;
        private const int DISPLAY_AFFECTED_NAME = 21;
        private const int DISPLAY_GROUP_ID = 22;
        private const int DISPLAY_GROUP_NAME = 23;
        /// <summary>
        /// DISPLAY_DATA_TYPE is 24, which is also the number of parameters GetParameters creates,
        /// and GetParameters uses it as the array length.
        /// </summary>
        private const int DISPLAY_DATA_TYPE = 24;
        private const int DISPLAY_DATA_ID_WAS = 25;
        private const int DISPLAY_DATA_ID_IS = 26;
        private const int DISPLAY_DATA = 27;
        private const int DISPLAY_ACTION_STRING = 28;
        private const int DISPLAY_AFF_EMP_PARENT_NAME = 29;
        private const int DISPLAY_PARENT_SRC_LOC_NAME = 30;
        private const int DISPLAY_PARENT_DST_LOC_NAME = 31;
        private const int DISPLAY_PARENT_GRP_LOC_ID = 32;
        private const int DISPLAY_PARENT_GRP_LOC_NAME = 33;
        private const int DISPLAY_QUANTITY = 34;
        private const int DISPLAY_SESSIONID = 35;
        private const int DISPLAY_PROCESSID = 36;
        private const int DISPLAY_DEVICEID = 37;
        private const int DISPLAY_DATA_ID_STRING = 38;
        private const int DISPLAY_MASTER_TOOL_ID = 39;

        /// <summary>
        /// Longest work order written. GetValidWorkOrder cuts longer values to this many characters
        /// before both the single-row insert and the bulk insert.
        /// </summary>
        public const int WORK_ORDER_MAX_LENGTH = 50;
        //---------------------------------------------------------------------------
        // EventLogDb
        //---------------------------------------------------------------------------
        public EventLogDb(DbConnection dbConnection, bool isServiceDb)
        {
            // The connection is only stored here. The service flag is fixed for the object's
            // lifetime, so one instance always takes the same enrichment path.
            this.mDbConnection = dbConnection;
            this.mIsServiceDb = isServiceDb;
        }

        //---------------------------------------------------------------------------
        // AddEventLog
        //---------------------------------------------------------------------------
        public void AddEventLog(WcfEventLog eventLog)
        {
            // The pocket lookup runs inside the INSERT statement itself, and only on a non-service
            // database for events that ask for it. For example, a non-service database with
            // NeedsPocketLookup true switches the statement to INSERT ... SELECT FROM Tools; every
            // other case uses a plain VALUES list.
            var doToolPocketLookup = !this.mIsServiceDb && eventLog.NeedsPocketLookup;

            //default to parentLookups always
            HandleDeferredParentLookups(eventLog, null);
            // Runs after the parent lookups so that both helpers have changed eventLog before
            // GetParameters reads it. On a non-service database it returns at once. Passing null
            // lets each helper create its own Db object only when a lookup is actually needed.
            HandleDeferredProcessLookup(eventLog, null);
            // The statement text is assembled from pieces. With the pocket lookup, the VALUES list
            // becomes a SELECT over the tool, its pocket, its top kit parent
            // (ToolsParentChild.TopParentId) and that parent's pocket. Drawer falls back from the
            // tool's pocket to the parent's pocket to @drawer. RoiID falls back only from pocket
            // to parent pocket, so it is NULL when neither pocket is found. Because that form
            // filters on t.ID = @toolID, it inserts a row only when that tool exists.
            using (DbCommand command = DalFactory.GetDbCommand(
                @"
INSERT INTO EventLog
(
  EventTime,
  ActionID,
  ToolID,
  Drawer,
  RoiID,
  LocationSourceID,
  LocationDestID,
  LocationGenericID,
  WorkOrder,
  ParentAffEmpID,
  ParentSourceID,
  ParentDestID,
  ParentGroupID,
  GroupID,
  EmployeeID,
  AffectedEmployeeID,
  Quantity,
  DataType,
  DataIdWas,
  DataIdIs,
  Data,
  SessionID,
  ProcessID,
  DeviceID
)
" + DalFactory.OutputInsertedValue("ID") + @"
" + (doToolPocketLookup ? @" SELECT" : @" VALUES (") + @"
  @eventTime,
  @actionID,
  @toolID,
  -- don't overwrite drawer if the pocket is not found
  -- ... we put non-drawer values here (like hub compartment #)
  " + (doToolPocketLookup ? "COALESCE(p.drawer, parentP.drawer, @drawer), " : "@drawer, ") + @"
  " + (doToolPocketLookup ? "COALESCE(p.RoiID, parentP.RoiID), " : "@roiID, ") + @"
  @locationSourceID,
  @locationDestID,
  @locationGenericID,
  @workOrder,
  @parentAffEmpID,
  @parentSourceID,
  @parentDestID,
  @parentGroupID,
  @groupID,
  @employeeID,
  @affectedEmployeeID,
  @quantity,
  @dataType,
  @dataIDWas,
  @dataIDIs,
  @data,
  @sessionID,
  @processID,
  @deviceID
  " + (doToolPocketLookup ? @"
    FROM Tools t
    LEFT JOIN Pockets p ON p.ID = t.PocketID
    LEFT JOIN ToolsParentChild tpc ON tpc.ChildId = t.ID
    LEFT JOIN Tools parentT ON parentT.ID = tpc.TopParentId
    LEFT JOIN Pockets parentP ON parentP.ID = parentT.PocketID
    WHERE t.ID = @toolID
  " : ")") + @"
;
" + DalFactory.SELECT_LAST_INSERTED_ROW, this.mDbConnection))
            {
                // GetParameters binds all 24 names the statement can use; @roiID is bound even in
                // the SELECT form, which reads the ROI from the pockets instead.
                command.Parameters.AddRange(GetParameters(eventLog));
                // ExecuteScalar returns the first column of the first row the batch yields. That
                // value is converted as the new row's ID and written back onto the caller's event
                // object.
                eventLog.ID = Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Builds one parameter for each column of the single-row insert. Each optional value that
        /// is null becomes DBNull.Value, so the provider sends SQL NULL rather than omitting the
        /// parameter.
        /// </summary>
        public static DbParameter[] GetParameters(WcfEventLog eventLog)
        {
            // The 24 assignments below fill indices 0 to 23 exactly. Adding a parameter means
            // enlarging the array, otherwise an IndexOutOfRangeException follows.
            DbParameter[] parameters = new DbParameter[DISPLAY_DATA_TYPE];

            parameters[0] = DalFactory.GetDbParameter("@eventTime", SqlDbType.DateTime, eventLog.EventTime);
            parameters[1] = DalFactory.GetDbParameter("@actionID", SqlDbType.Int, (int)eventLog.Action);
            parameters[2] = DalFactory.GetDbParameter("@toolID", SqlDbType.Int, eventLog.ToolId ?? (object)DBNull.Value);
            parameters[3] = DalFactory.GetDbParameter("@drawer", SqlDbType.Int, eventLog.Drawer ?? (object)DBNull.Value);
            parameters[4] = DalFactory.GetDbParameter("@locationSourceID", SqlDbType.Int, eventLog.LocationSourceID ?? (object)DBNull.Value);
            parameters[5] = DalFactory.GetDbParameter("@locationDestID", SqlDbType.Int, eventLog.LocationDestID ?? (object)DBNull.Value);
            parameters[6] = DalFactory.GetDbParameter("@locationGenericID", SqlDbType.Int, eventLog.LocationGenericID ?? (object)DBNull.Value);
            // A work order longer than WORK_ORDER_MAX_LENGTH is cut; for example, a 60-character
            // value is sent as its first 50 characters. Null stays null and is sent as DBNull.
            parameters[7] = DalFactory.GetDbParameter("@workOrder", SqlDbType.NVarChar, GetValidWorkOrder(eventLog.WorkOrder) ?? (object)DBNull.Value);
            parameters[8] = DalFactory.GetDbParameter("@parentAffEmpID", SqlDbType.Int, eventLog.ParentAffEmpID ?? (object)DBNull.Value);
            parameters[9] = DalFactory.GetDbParameter("@parentSourceID", SqlDbType.Int, eventLog.ParentSourceID ?? (object)DBNull.Value);
            parameters[10] = DalFactory.GetDbParameter("@parentDestID", SqlDbType.Int, eventLog.ParentDestID ?? (object)DBNull.Value);
            parameters[11] = DalFactory.GetDbParameter("@parentGroupID", SqlDbType.Int, eventLog.ParentGroupID ?? (object)DBNull.Value);
            parameters[12] = DalFactory.GetDbParameter("@groupID", SqlDbType.Int, eventLog.GroupID ?? (object)DBNull.Value);
            parameters[13] = DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, eventLog.EmployeeId ?? (object)DBNull.Value);
            parameters[14] = DalFactory.GetDbParameter("@affectedEmployeeID", SqlDbType.Int, eventLog.AffectedEmployeeId ?? (object)DBNull.Value);
            parameters[15] = DalFactory.GetDbParameter("@quantity", SqlDbType.Decimal, eventLog.Quantity ?? (object)DBNull.Value);
            // Like EventTime and the action, DataType is passed without a null mapping, while each
            // optional field maps null to DBNull.Value.
            parameters[16] = DalFactory.GetDbParameter("@dataType", SqlDbType.Int, eventLog.DataType);
            parameters[17] = DalFactory.GetDbParameter("@dataIDWas", SqlDbType.Int, eventLog.DataIDWas ?? (object)DBNull.Value);
            parameters[18] = DalFactory.GetDbParameter("@dataIDIs", SqlDbType.Int, eventLog.DataIDIs ?? (object)DBNull.Value);
            parameters[19] = DalFactory.GetDbParameter("@data", SqlDbType.NVarChar, eventLog.Data ?? (object)DBNull.Value);
            parameters[20] = DalFactory.GetDbParameter("@roiID", SqlDbType.Int, eventLog.RoiID ?? (object)DBNull.Value);
            parameters[21] = DalFactory.GetDbParameter("@sessionID", SqlDbType.Int, eventLog.SessionID ?? (object)DBNull.Value);
            parameters[22] = DalFactory.GetDbParameter("@processID", SqlDbType.Int, eventLog.ProcessID ?? (object)DBNull.Value);
            parameters[23] = DalFactory.GetDbParameter("@deviceID", SqlDbType.Int, eventLog.DeviceID ?? (object)DBNull.Value);

            return parameters;
        }

        /// <summary>
        /// Bulk path. It enriches each event in memory, then hands the list to the private Add
        /// without IDs so the database assigns them. Unlike AddEventLog, pocket data is fetched per
        /// event in C# rather than inside the INSERT, and ProcessID is left as each event carries
        /// it.
        /// </summary>
        public void AddEventLogs(List<WcfEventLog> events)
        {
            // Same gate as AddEventLog: pocket data is looked up only on a non-service database.
            if (!mIsServiceDb)
            {
                var pocketGetter = new WcfPocketGetter(mDbConnection);
                // Only events flagged NeedsPocketLookup are visited. Each of them must carry a
                // ToolId, because ToolId.Value throws InvalidOperationException when it is null.
                var evtsNeedingPlookup = events.Where(l => l.NeedsPocketLookup);
                foreach (var evt in evtsNeedingPlookup)
                {
                    var pocket = pocketGetter.GetByToolId(evt.ToolId.Value);
                    // handle kit children
                    if (pocket == null)
                    {
                        // A tool with no pocket of its own is looked up a second time through
                        // GetByKitChildToolId before giving up.
                        pocket = pocketGetter.GetByKitChildToolId(evt.ToolId.Value);
                    }
                    // Drawer keeps its incoming value when no pocket is found, but RoiID is always
                    // overwritten and becomes null in that case. For example, evt.Drawer 3 with no
                    // pocket gives Drawer 3 and RoiID null; a pocket in drawer 5 with ROI 12 gives
                    // 5 and 12.
                    evt.Drawer = pocket?.Drawer ?? evt.Drawer;
                    evt.RoiID = pocket?.ROIID;
                }
            }
            // Parent lookups run on every event after the pocket step and before the DataTable is
            // built, so the filled values are the ones inserted.
            HandleDeferredParentLookups(events);
            // false leaves the ID column out of the table, so each new row gets its ID from the
            // database.
            Add(events, false);
        }

        /// <summary>
        /// Applies the single-event lookup to each event in turn. locations stays null for the
        /// whole loop, because the local function assigns only its own copy of the treeDb
        /// parameter. As a result, each event that needs a location parent creates its own
        /// LocationTreeDb.
        /// </summary>
        private void HandleDeferredParentLookups(List<WcfEventLog> events)
        {
            LocationTreeDb locations = null;
            foreach (WcfEventLog log in events)
            {
                HandleDeferredParentLookups(log, locations);
            }
        }

        /// <summary>
        /// Fills missing parent-location fields from the related tool, location, employee or group,
        /// never overwriting a value already set. Each block fires only when its key field has a
        /// value and its parent field is null, so a repeat call does no lookups for fields already
        /// filled.
        /// </summary>
        private void HandleDeferredParentLookups(WcfEventLog log, LocationTreeDb treeDb)
        {
            // Local function shared by the source and destination blocks. It creates the
            // LocationTreeDb on first use and turns a -1 result into null, so no parent is stored
            // in that case.
            int? LocationParentLookup(int child)
            {
                if (treeDb == null)
                {
                    treeDb = new LocationTreeDb(this.mDbConnection);
                }
                // For example, a parent of 7 is returned as 7, while -1 becomes null and leaves
                // ParentSourceID or ParentDestID unset.
                var parentId = treeDb.GetParentLocationLoggingForLocationId(child);
                // -1 may be valid for parents that should be ignored
                if (parentId != -1)
                {
                    return parentId;
                }
                return null;
            }

            // see if the source ID is our tool's home location
            // ... if not, we have other relationship logic below
            if (log.ToolId.HasValue) {
                // A tool event without an explicit source takes the tool's home location as its
                // source, which then feeds the ParentSourceID lookup below. The tool object is
                // dereferenced directly, so ToolId must refer to an existing tool.
                if (!log.LocationSourceID.HasValue)
                {
                    var getterTool = new WcfToolGetter(this.mDbConnection);
                    WcfTool tool = getterTool.GetByPrimaryKey(log.ToolId.Value);
                    log.LocationSourceID = tool.HomeLocationID;
                }
            }

            // Runs after the block above, so a source taken from the tool's home location gets its
            // parent in the same call.
            if (log.LocationSourceID.HasValue)
            {
                if (!log.ParentSourceID.HasValue)
                {
                    log.ParentSourceID = LocationParentLookup(log.LocationSourceID.Value);
                }
            }

            // The destination gets its parent through the same tree lookup and the same -1 rule as
            // the source.
            if (log.LocationDestID.HasValue)
            {
                if (!log.ParentDestID.HasValue)
                {
                    log.ParentDestID = LocationParentLookup(log.LocationDestID.Value);
                }
            }

            // The affected employee's parent is the employee's HomeLocationId, read directly
            // rather than through the location tree, so the -1 mapping does not apply here. The
            // employee must exist, because its object is dereferenced without a check.
            if (log.AffectedEmployeeId.HasValue)
            {
                if (!log.ParentAffEmpID.HasValue)
                {
                    var emp = new WcfEmployeeGetter(this.mDbConnection).GetByPrimaryKey(log.AffectedEmployeeId.Value);
                    log.ParentAffEmpID = emp.HomeLocationId;
                }
            }

            // Groups follow the same rule as employees: the group's HomeLocationId becomes
            // ParentGroupID.
            if (log.GroupID.HasValue)
            {
                if (!log.ParentGroupID.HasValue)
                {
                    var grp = new WcfGroupGetter(this.mDbConnection).GetByPrimaryKey(log.GroupID.Value);
                    log.ParentGroupID = grp.HomeLocationId;
                }
            }
        }

        /// <summary>
        /// Sets ProcessID on a service database from the tool process history, passing the event
        /// time along with the key. A tool event uses its tool ID. A personal-tool event without a
        /// tool uses DataIDIs, then DataIDWas, then -1. Any other event leaves ProcessID null.
        /// </summary>
        private void HandleDeferredProcessLookup(WcfEventLog log, ToolProcessHistoryDb tphDb)
        {
            // Creates the ToolProcessHistoryDb on first use, so an event that returns early
            // constructs nothing.
            ToolProcessHistoryDb GetDbClass()
            {
                if (tphDb == null)
                {
                    tphDb = new ToolProcessHistoryDb(this.mDbConnection);
                }
                return tphDb;
            }

            // no need to lookup if processID is already assigned
            if (!this.mIsServiceDb || log.ProcessID.HasValue)
                return;
            if (log.ToolId.HasValue)
            {
                log.ProcessID = GetDbClass().GetIdForToolEvent(log.ToolId.Value, log.EventTime);
            }
            else if (log.DataType == EventLogDataTypes.PersonalTool)
            {
                // For example, DataIDIs null and DataIDWas 42 passes 42; if both are null, -1 is
                // passed.
                log.ProcessID = GetDbClass().GetIdForPersonalToolEvent(
                    log.DataIDIs ?? log.DataIDWas ?? -1, log.EventTime);
            }
        }

        //---------------------------------------------------------------------------
        // Add
        //---------------------------------------------------------------------------
        public void Add(List<WcfEventLog> events)
        {
            // The public bulk insert keeps each event's own ID value in the ID column, unlike
            // AddEventLogs. No lookups run on this path, so the events must already carry every
            // value to be stored.
            Add(events, true);
        }

        /// <summary>
        /// Copies the events into a DataTable shaped like EventLog and writes them in one
        /// DalFactory.BulkInsert call. Values are copied exactly as the events hold them, apart
        /// from the work-order cut.
        /// </summary>
        private void Add(List<WcfEventLog> events, bool includeId)
        {
            using (DataTable table = new DataTable())
            {
                // When present, the ID column comes first, so the two row arrays below differ only
                // by that leading value.
                if (includeId)
                {
                    table.Columns.Add("ID", typeof(int));
                }

                // This column list sets the positional order that DataRowCollection.Add uses for
                // the object arrays below. EmployeeID, AffectedEmployeeID and GroupID come in that
                // order here, not in the INSERT order of AddEventLog, so both arrays must follow
                // this list.
                table.Columns.Add("EventTime", typeof(DateTime));
                table.Columns.Add("ActionID", typeof(int));
                table.Columns.Add("ToolID", typeof(int));
                table.Columns.Add("Drawer", typeof(int));
                table.Columns.Add("RoiID", typeof(int));
                table.Columns.Add("LocationSourceID", typeof(int));
                table.Columns.Add("LocationDestID", typeof(int));
                table.Columns.Add("LocationGenericID", typeof(int));
                table.Columns.Add("WorkOrder", typeof(string));
                table.Columns.Add("ParentAffEmpID", typeof(int));
                table.Columns.Add("ParentSourceID", typeof(int));
                table.Columns.Add("ParentDestID", typeof(int));
                table.Columns.Add("ParentGroupID", typeof(int));
                table.Columns.Add("EmployeeID", typeof(int));
                table.Columns.Add("AffectedEmployeeID", typeof(int));
                table.Columns.Add("GroupID", typeof(int));
                table.Columns.Add("Quantity", typeof(decimal));
                table.Columns.Add("DataType", typeof(int));
                table.Columns.Add("DataIdWas", typeof(int));
                table.Columns.Add("DataIdIs", typeof(int));
                table.Columns.Add("Data", typeof(string));
                table.Columns.Add("SessionID", typeof(int));
                table.Columns.Add("ProcessID", typeof(int));
                table.Columns.Add("DeviceID", typeof(int));

                for (int i = 0; i < events.Count; i++)
                {
                    if (includeId)
                    {
                        // 25 values with the ID first. Each value must sit at the same position as
                        // its column above, or it lands in the wrong column or fails the column's
                        // type.
                        table.Rows.Add(new object[] { 
                            events[i].ID, 
                            events[i].EventTime, 
                            (int)events[i].Action, 
                            events[i].ToolId,
                            events[i].Drawer,   
                            events[i].RoiID,              
                            events[i].LocationSourceID,
                            events[i].LocationDestID,
                            events[i].LocationGenericID,
                            GetValidWorkOrder(events[i].WorkOrder),
                            events[i].ParentAffEmpID,
                            events[i].ParentSourceID,
                            events[i].ParentDestID,
                            events[i].ParentGroupID,
                            events[i].EmployeeId,
                            events[i].AffectedEmployeeId,
                            events[i].GroupID,
                            events[i].Quantity,
                            events[i].DataType,   
                            events[i].DataIDWas,
                            events[i].DataIDIs,    
                            events[i].Data,
                            events[i].SessionID,
                            events[i].ProcessID,
                            events[i].DeviceID});
                    }
                    else
                    {
                        // 24 values: the same as the branch above without the leading ID.
                        table.Rows.Add(new object[] {
                            events[i].EventTime, 
                            (int)events[i].Action, 
                            events[i].ToolId,
                            events[i].Drawer,                
                            events[i].RoiID,              
                            events[i].LocationSourceID,
                            events[i].LocationDestID,
                            events[i].LocationGenericID,
                            GetValidWorkOrder(events[i].WorkOrder),
                            events[i].ParentAffEmpID,
                            events[i].ParentSourceID,
                            events[i].ParentDestID,
                            events[i].ParentGroupID,
                            events[i].EmployeeId,
                            events[i].AffectedEmployeeId,
                            events[i].GroupID,
                            events[i].Quantity,
                            events[i].DataType,   
                            events[i].DataIDWas,
                            events[i].DataIDIs,    
                            events[i].Data,
                            events[i].SessionID,
                            events[i].ProcessID,
                            events[i].DeviceID});
                    }
                }

                // All rows go in one call after the table is complete, so an exception raised
                // while building rows writes nothing.
                DalFactory.BulkInsert(this.mDbConnection, "EventLog", table);
            }
        }

        /// <summary>
        /// Returns up to 100 raw events. With the flag set, only rows whose automation is marked
        /// complete are returned. The query has no ORDER BY, so the database decides which 100 rows
        /// come back.
        /// </summary>
        public List<WcfEventLog> GetNextBatch(bool completedAutomationsOnly = false)
        {
            // The text leaves out the SELECT keyword and is passed to DalFactory.SelectTop
            // together with the limit "100".
            var sql = "* FROM EventLog";

            if (completedAutomationsOnly)
            {
                sql = sql + " WHERE AutomationComplete = 1";
            }

            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(sql, "100") ?? "", mDbConnection)) // 100 = batch size
            using (DbDataReader dataReader = command.ExecuteReader())
            {
                List<WcfEventLog> values = new List<WcfEventLog>();

                while (dataReader.Read())
                {
                    values.Add(ReadEventLogFromSqlDataReader(dataReader));
                }

                return values;
            }
        }

        /// <summary>
        /// Returns up to 100 events whose automation is not complete. A row with NULL in
        /// AutomationComplete fails &lt;&gt; 1 in SQL, so only non-null values other than 1 match.
        /// SetAutomationComplete removes a row from this set.
        /// </summary>
        public List<WcfEventLog> GetNextAutomationBatch()
        {
            var sql = "* FROM EventLog " +
                " WHERE AutomationComplete <> 1";

            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(sql, "100") ?? "", mDbConnection)) // 100 = batch size
            using (DbDataReader dataReader = command.ExecuteReader())
            {
                List<WcfEventLog> values = new List<WcfEventLog>();

                while (dataReader.Read())
                {
                    values.Add(ReadEventLogFromSqlDataReader(dataReader));
                }

                return values;
            }
        }

        /// <summary>
        /// Sets an event log entry as completed by the local auto reports
        /// </summary>
        /// <param name="targetId">Pk to update</param>
        public void SetAutomationComplete(int targetId)
        {
            // Sets the flag on one row. After that, the row no longer appears in
            // GetNextAutomationBatch and does appear in GetNextBatch(true). An unknown ID updates
            // nothing and raises no error.
            string query = @"UPDATE EventLog
                SET
                    AutomationComplete = 1

                WHERE EventLog.ID = @targetId";

            using (DbCommand command = DalFactory.GetDbCommand(query, this.mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, targetId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts all rows or, when maxDate is given, only those strictly earlier. That is the same
        /// range DeleteByMaxDate removes, so it can size a purge before it runs.
        /// </summary>
        public int GetCount(DateTime? maxDate = null)
        {
            string clause = string.Empty;
            var extraParams = new List<DbParameter>();
            if (maxDate.HasValue)
            {
                clause = "WHERE EventTime < @maxDate";
                extraParams.Add(DalFactory.GetDbParameter("@maxDate", SqlDbType.DateTime, maxDate));
            }
            using (var command = DalFactory.GetDbCommand("SELECT COUNT(ID) FROM EventLog " + clause, mDbConnection))
            {
                command.Parameters.AddRange(extraParams.ToArray());
                // COUNT yields an int on SQL Server, which is what the direct unboxing cast
                // expects.
                return (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Deletes every row whose ID is at most targetId, the bound itself included; for example,
        /// 100 removes ID 100 and every lower ID.
        /// </summary>
        public void DeleteIdAndBelow(int targetId)
        {
            string query = @"DELETE FROM EventLog WHERE ID <= @targetId";

            using (DbCommand command = DalFactory.GetDbCommand(query, this.mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@targetId", SqlDbType.Int, targetId));
                command.ExecuteNonQuery();
            }
        }

        public int DeleteByMaxDate(DateTime maxDate, Action<int> updateCallback = null)
        {
            if (DalFactory.SQLEngine != DalFactory.SQLEngineType.SQLServer)
            {
                throw new NotSupportedException("SQL ONLY!");
            }
            // The interpolation inserts only the constant 4000, and the date stays a parameter.
            // SELECT @@ROWCOUNT makes ExecuteScalar return the number of rows this chunk deleted.
            var query = $@"
                DELETE TOP({4000}) FROM EventLog WHERE EventTime < @maxDate;
                SELECT @@ROWCOUNT
            ";

            using (var command = DalFactory.GetDbCommand(query, mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@maxDate", SqlDbType.DateTime, maxDate));
                var shouldContinue = true;
                int totalRecordsDeleted = 0;
                // The same command, with the same parameter, runs again until a chunk deletes
                // fewer than 4000 rows. For example, 9000 old rows give chunks of 4000, 4000 and
                // 1000 and then stop; exactly 8000 rows need a third run that deletes 0.
                while(shouldContinue)
                {
                    var rc = (int)command.ExecuteScalar();
                    totalRecordsDeleted += rc;
                    // The callback receives the running total, not the chunk size. It is called
                    // once per chunk, including a final chunk of zero, so 9000 rows report 4000,
                    // 8000 and 9000.
                    updateCallback?.Invoke(totalRecordsDeleted);
                    shouldContinue = rc >= 4000;                    
                }

                return totalRecordsDeleted;
            }
        }

        /// <summary>
        /// Builds a set of flags describing what kinds of data are waiting, using single-row
        /// existence probes. A probe counts as a hit when ExecuteScalar returns non-null, which
        /// happens whenever the query yields a row.
        /// </summary>
        public DeviceDataToServicePendingValues IsAnyServiceUpdates()
        {
            // Starts with no bits set, so the result stays at that value when every probe misses.
            DeviceDataToServicePendingValues hasToSend = default;
            
            // SB Events
            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(
                "1 as A " +  // 1 as A is needed to make the ADODB.Recordset happy later on
                "FROM EventLog WHERE AutomationComplete = 0", "1"), mDbConnection))
            {
                if (command.ExecuteScalar() != null)
                {
                    // Unfinished automation rows also set AutomationPending, which the later checks do
                    // not.
                    hasToSend |= DeviceDataToServicePendingValues.NonFileTransfer | DeviceDataToServicePendingValues.AutomationPending;
                }
            }

            // All Events
            if (!hasToSend.HasFlag(DeviceDataToServicePendingValues.NonFileTransfer))
            {
                // Reached only when no unfinished automation row was found. Any row at all in
                // EventLog then sets NonFileTransfer.
                using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(
                    "1 as A " +  // 1 as A is needed to make the ADODB.Recordset happy later on
                    "FROM EventLog", "1"), mDbConnection))
                {
                    if (command.ExecuteScalar() != null)
                    {
                        hasToSend |= DeviceDataToServicePendingValues.NonFileTransfer;
                    }
                }
            }

            // Target Values
            // N.B. - pointless at the moment since PendingUpdates is only used within LTT at the moment
            if (!hasToSend.HasFlag(DeviceDataToServicePendingValues.NonFileTransfer))
            {
                // Also skipped once NonFileTransfer is set, since this probe could only set that
                // same flag.
                using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(
                    "1 as A " + // 1 as A is needed to make the ADODB.Recordset happy later on
                    "FROM PendingUpdates", "1"), mDbConnection))
                {
                    if (command.ExecuteScalar() != null)
                    {
                        hasToSend |= DeviceDataToServicePendingValues.NonFileTransfer;
                    }
                }
            }

            // File Sends
            using (DbCommand command = DalFactory.GetDbCommand(DalFactory.SelectTop(
                "1 as A " +  // 1 as A is needed to make the ADODB.Recordset happy later on
                "FROM FileTransferRequests", "1"), mDbConnection))
            {
                // File transfers are always probed, whatever the other results. For example,
                // pending automation rows plus one file request give NonFileTransfer |
                // AutomationPending | FileTransfer, while empty EventLog and PendingUpdates tables
                // with one file request give only FileTransfer.
                if (command.ExecuteScalar() != null)
                {
                    hasToSend |= DeviceDataToServicePendingValues.FileTransfer;
                }
            }

            return hasToSend;
        }

        /// <summary>
        /// Builds the display select: every event column plus names joined from actions, tools,
        /// master tools, locations, employees, groups and status types. The culture string is
        /// inserted as text, not as a parameter, to name a column in EventLogActions and
        /// CustomText, so it must match an existing column.
        /// </summary>
        private string DisplaySelectQuery(string culture)
        {
            // Part number and description come from the tool's master tool. For events whose
            // DataType is MasterTools, they come from the master tool named by DataIdIs, or
            // DataIdWas when DataIdIs is null. The status name is joined only for StatusTypes
            // events, through DataIdIs. Because every join is LEFT, each event in range yields
            // exactly one row even when no name is found.
            return string.Format(
            @"SELECT
   evts.ID
  ,evts.EventTime
  ,evts.ActionID
  ,evts.ToolID
  ,COALESCE(mt.PartNumber, mt_mt.PartNumber) as PartNumber
  ,COALESCE(mt.Description, mt_mt.Description) as Description
  ,evts.Drawer
  ,evts.RoiID
  ,evts.LocationSourceID
  ,locSource.Name
  ,evts.LocationDestID
  ,locDest.Name
  ,evts.LocationGenericID
  ,locGen.Name
  ,evts.WorkOrder
  ,evts.ParentAffEmpID
  ,evts.ParentSourceID
  ,evts.ParentDestID
  ,evts.EmployeeID
  ,emp.DisplayName
  ,evts.AffectedEmployeeID
  ,affEmp.DisplayName
  ,evts.GroupID
  ,Groups.Name
  ,evts.DataType
  ,evts.DataIdWas
  ,evts.DataIdIs
  ,evts.Data
  ,ela.{0}
  ,locAffEmp.Name
  ,locParSrc.Name
  ,locParDst.Name
  ,evts.ParentGroupID
  ,locParGrp.Name
  ,evts.Quantity
  ,evts.SessionID
  ,evts.ProcessID
  ,evts.DeviceID
  ,st_ct.{1}
  ,COALESCE(mt.ID, mt_mt.ID) as MasterToolID
FROM EventLog evts
  LEFT JOIN EventLogActions ela ON ela.ActionID = evts.ActionID
  LEFT JOIN Tools ON Tools.ID = evts.ToolID
  LEFT JOIN MasterTools mt ON mt.ID = Tools.MasterToolID
  LEFT JOIN MasterTools mt_mt ON evts.DataType = {2} AND mt_mt.ID = COALESCE(evts.DataIdIs, evts.DataIdWas)
  LEFT JOIN Locations locSource ON locSource.ID = evts.LocationSourceID
  LEFT JOIN Locations locDest ON locDest.ID = evts.LocationDestID
  LEFT JOIN Locations locAffEmp ON locAffEmp.ID = evts.ParentAffEmpID
  LEFT JOIN Locations locParSrc ON locParSrc.ID = evts.ParentSourceID
  LEFT JOIN Locations locParDst ON locParDst.ID = evts.ParentDestID
  LEFT JOIN Locations locParGrp ON locParGrp.ID = evts.ParentGroupID
  LEFT JOIN LocationGenerics locGen ON locGen.ID = evts.LocationGenericID
  LEFT JOIN Employees emp ON emp.ID = evts.EmployeeID
  LEFT JOIN Employees affEmp ON affEmp.ID = evts.AffectedEmployeeID
  LEFT JOIN Groups ON Groups.ID = evts.GroupID
  LEFT JOIN StatusTypes st ON evts.DataType = {3} AND st.ID = evts.DataIdIs
  LEFT JOIN CustomText st_ct ON st_ct.ID = st.NameTextID",
            culture, culture, (int)EventLogDataTypes.MasterTools, (int)EventLogDataTypes.StatusTypes);
        }

        //---------------------------------------------------------------------------
        // ExtractDisplayFromDataReader
        //---------------------------------------------------------------------------
        private EventDisplay ExtractDisplayFromDataReader(DbDataReader dr)
        {
            // A name is taken only when its ID column is non-null, so a NULL employee ID gives
            // null for both the ID and the name.
            var empExists = !Convert.IsDBNull(dr[DISPLAY_EMPLOYEE_ID]);
            var affEmpExists = !Convert.IsDBNull(dr[DISPLAY_AFFECTED_ID]);

            // Reads each column by ordinal. Most nullable columns are checked for DBNull first.
            // groupName and the four parent location names go straight through Convert.ToString,
            // which turns DBNull into an empty string, so those come out as "" rather than null.
            // ID, time, action and data type are converted without a check, so they must not be
            // NULL.
            return new EventDisplay(
                iD: Convert.ToInt32(dr[EventLogDb.DISPLAY_EVENT_ID])
                , logTime: Convert.ToDateTime(dr[EventLogDb.DISPLAY_EVENT_TIME])
                , action: (LogActions)Convert.ToInt32(dr[EventLogDb.DISPLAY_ACTION_ID])
                , actionString: Convert.ToString(dr[EventLogDb.DISPLAY_ACTION_STRING])
                , drawer: Convert.IsDBNull(dr[DISPLAY_DRAWER]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_DRAWER])
                , RoiID: Convert.IsDBNull(dr[DISPLAY_ROI_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_ROI_ID])
                , toolID: Convert.IsDBNull(dr[DISPLAY_TOOL_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_TOOL_ID])
                , partNo: Convert.IsDBNull(dr[DISPLAY_PART_NUMBER]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_PART_NUMBER])
                , partName: Convert.IsDBNull(dr[DISPLAY_PART_NAME]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_PART_NAME])
                , locSourceID: Convert.IsDBNull(dr[DISPLAY_LOC_SOURCE_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_LOC_SOURCE_ID])
                , locSourceName: Convert.IsDBNull(dr[DISPLAY_LOC_SOURCE_NAME]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_LOC_SOURCE_NAME])
                , locDestID: Convert.IsDBNull(dr[DISPLAY_LOC_DEST_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_LOC_DEST_ID])
                , locDestName: Convert.IsDBNull(dr[DISPLAY_LOC_DEST_NAME]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_LOC_DEST_NAME])
                , locGenericID: Convert.IsDBNull(dr[DISPLAY_LOC_GEN_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_LOC_GEN_ID])
                , locGenericName: Convert.IsDBNull(dr[DISPLAY_LOC_GEN_NAME]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_LOC_GEN_NAME])
                , workOrder: Convert.IsDBNull(dr[DISPLAY_WORK_ORDER]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_WORK_ORDER])
                , employeeID: empExists ? (int?)Convert.ToInt32(dr[EventLogDb.DISPLAY_EMPLOYEE_ID]) : null
                , employeeName: empExists ? Convert.ToString(dr[EventLogDb.DISPLAY_EMPLOYEE_NAME]) : null
                , affectedEmployeeID: affEmpExists ? (int?)Convert.ToInt32(dr[EventLogDb.DISPLAY_AFFECTED_ID]) : null
                , affectedEmployeeName: affEmpExists ? Convert.ToString(dr[EventLogDb.DISPLAY_AFFECTED_NAME]) : null
                , groupID: Convert.IsDBNull(dr[DISPLAY_GROUP_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_GROUP_ID])
                , groupName: Convert.ToString(dr[EventLogDb.DISPLAY_GROUP_NAME])
                , quantity: Convert.IsDBNull(dr[DISPLAY_QUANTITY]) ? (decimal?)null : Convert.ToDecimal(dr[EventLogDb.DISPLAY_QUANTITY])
                , dataType: Convert.ToInt32(dr[EventLogDb.DISPLAY_DATA_TYPE])
                , dataIDWas: Convert.IsDBNull(dr[DISPLAY_DATA_ID_WAS]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_DATA_ID_WAS])
                , dataIDIs: Convert.IsDBNull(dr[DISPLAY_DATA_ID_IS]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_DATA_ID_IS])
                , data: Convert.IsDBNull(dr[DISPLAY_DATA]) ? null : Convert.ToString(dr[EventLogDb.DISPLAY_DATA])
                , parentAffEmpId: Convert.IsDBNull(dr[DISPLAY_PARENT_AFF_EMP_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_PARENT_AFF_EMP_ID])
                , parentAffEmpName: Convert.ToString(dr[DISPLAY_AFF_EMP_PARENT_NAME])
                , parentSrcLocId: Convert.IsDBNull(dr[DISPLAY_PARENT_SRC_LOC_ID]) ? (int?)null : Convert.ToInt32(dr[EventLogDb.DISPLAY_PARENT_SRC_LOC_ID])
                , parentSrcLocName: Convert.ToString(dr[DISPLAY_PARENT_SRC_LOC_NAME])
                , parentDstLocId: Convert.IsDBNull(dr[DISPLAY_PARENT_DST_LOC_ID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_PARENT_DST_LOC_ID])
                , parentDstLocName: Convert.ToString(dr[DISPLAY_PARENT_DST_LOC_NAME])
                , parentGrpLocId: Convert.IsDBNull(dr[DISPLAY_PARENT_GRP_LOC_ID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_PARENT_GRP_LOC_ID])
                , parentGrpLocName: Convert.ToString(dr[DISPLAY_PARENT_GRP_LOC_NAME])
                , sessionId: Convert.IsDBNull(dr[DISPLAY_SESSIONID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_SESSIONID])
                , processId: Convert.IsDBNull(dr[DISPLAY_PROCESSID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_PROCESSID])
                , deviceId: Convert.IsDBNull(dr[DISPLAY_DEVICEID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_DEVICEID])
                , dataIdString: Convert.IsDBNull(dr[DISPLAY_DATA_ID_STRING]) ? null : Convert.ToString(dr[DISPLAY_DATA_ID_STRING])
                , masterToolId: Convert.IsDBNull(dr[DISPLAY_MASTER_TOOL_ID]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_MASTER_TOOL_ID])
            );
        }

        /// <summary>
        /// Obtains a DbCommand that filters event logs based on the request type.
        /// Location filtering will give you events that touch the provided location.
        /// Object filtering will give you the events that are applicable to the object type.
        /// </summary>
        /// <param name="selectQuery">Select statement to use</param>
        /// <param name="request">filter info</param>
        /// <returns>command to use for event log selection</returns>
        private DbCommand ConstructLocationFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            // The root location needs no tree filter, so every event in the time window is
            // returned. Any other location joins LocationsClosure once for each of six location
            // columns, and an event is kept when at least one of those columns has the target as
            // an Ancestor. Both time bounds are exclusive, and results run newest first.
            var whereClause = request.ObjectID == EventLog.ROOT_LOCATION_ID ?
@"
WHERE evts.EventTime > @startTime AND evts.EventTime < @endTime
ORDER BY evts.EventTime DESC" :
@"
LEFT JOIN LocationsClosure AS treeLs ON treeLs.Ancestor = @targetLocID AND treeLs.Descendant = evts.LocationSourceID
LEFT JOIN LocationsClosure AS treePae ON treePae.Ancestor = @targetLocID AND treePae.Descendant = evts.ParentAffEmpID
LEFT JOIN LocationsClosure AS treePs ON treePs.Ancestor = @targetLocID AND treePs.Descendant = evts.ParentSourceID
LEFT JOIN LocationsClosure AS treePd ON treePd.Ancestor = @targetLocID AND treePd.Descendant = evts.ParentDestID
LEFT JOIN LocationsClosure AS treePg ON treePg.Ancestor = @targetLocID AND treePg.Descendant = evts.ParentGroupID
LEFT JOIN LocationsClosure AS treeLd ON treeLd.Ancestor = @targetLocID AND treeLd.Descendant = evts.LocationDestID

WHERE evts.EventTime > @startTime AND evts.EventTime < @endTime
AND (treeLs.Ancestor IS NOT NULL
 OR treePae.Ancestor IS NOT NULL
 OR treePs.Ancestor IS NOT NULL
 OR treePd.Ancestor IS NOT NULL
 OR treePg.Ancestor IS NOT NULL
 OR treeLd.Ancestor IS NOT NULL)
ORDER BY evts.EventTime DESC";

            // @targetLocID is bound in both cases, even though the root form never uses it.
            var cmd = DalFactory.GetDbCommand(selectQuery + " " + whereClause, mDbConnection);
            cmd.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@targetLocID", SqlDbType.Int, request.ObjectID));
            return cmd;
        }

        /// <summary>
        /// Obtains a DbCommand that filters event logs based on the request type.
        /// Location filtering will give you events that touch the provided location.
        /// Object filtering will give you the events that are applicable to the object type.
        /// </summary>
        /// <param name="selectQuery">Select statement to use</param>
        /// <param name="request">filter info</param>
        /// <returns>command to use for event log selection</returns>
        private DbCommand ConstructObjectFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            // Builds the time-window filter ANDed with an OR of two parts. The first is a per-type
            // clause on the object's own columns. The second is a generic clause matching events
            // whose DataType equals the request's type and whose DataIdIs or DataIDWas equals the
            // object ID.
            string whereClause = "WHERE evts.EventTime > @startTime AND evts.EventTime < @endTime";
            string orderClause = "ORDER BY evts.EventTime DESC";
            string filteredEventClause = string.Empty;
            var doLookedUpTools = false;

            // For example, Employees with ObjectID 5 gives AND ((evts.EmployeeID = @filterID OR
            // evts.AffectedEmployeeID = @filterID) OR (evts.DataType = @objectType AND ...)), with
            // @filterID bound to 5. Each clause ends in OR because the generic clause is always
            // appended after it.
            if (request.ObjectType == EventLogDataTypes.Employees)
            {
                filteredEventClause = "(evts.EmployeeID = @filterID OR evts.AffectedEmployeeID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.Locations)
            {
                filteredEventClause = "(evts.LocationSourceID = @filterID OR evts.LocationDestID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.Tools)
            {
                // For tools, when both DeviceLocationID and TargetAction are given, events with
                // that action on that device also match. A positive Drawer narrows that second
                // match to the drawer.
                if (request.DeviceLocationID.HasValue && request.TargetAction.HasValue)
                {
                    doLookedUpTools = true;
                    if (request.Drawer > 0)
                    {
                        filteredEventClause = "(evts.ToolID = @filterID OR (evts.ActionID = @targetAction AND evts.DeviceID = @deviceId AND evts.Drawer = @drawer)) OR";
                    }
                    else
                    {
                        filteredEventClause = "(evts.ToolID = @filterID OR (evts.ActionID = @targetAction AND evts.DeviceID = @deviceId)) OR";
                    }
                }
                else
                {
                    filteredEventClause = "(evts.ToolID = @filterID) OR";
                }
            }
            else if (request.ObjectType == EventLogDataTypes.Groups)
            {
                filteredEventClause = "(evts.GroupID = @filterID) OR";
            }
            else if (request.ObjectType == EventLogDataTypes.MasterTools)
            {
                // The MasterTools case uses the mt alias from the select, so any select passed in
                // must define that alias.
                filteredEventClause = "(mt.ID = @filterID) OR";
            }

            // Types with no branch above get only this generic clause.
            filteredEventClause += " (evts.DataType = @objectType AND (evts.DataIdIs = @filterID OR evts.DataIDWas = @filterID))";

            // string.Format is called with no arguments, so the composed text must contain no
            // curly braces, or it throws FormatException. The selects passed in have their
            // placeholders filled already.
            var cmd = DalFactory.GetDbCommand(string.Format(selectQuery + " " + whereClause + " AND (" + filteredEventClause + ") " + orderClause), mDbConnection);

            cmd.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, request.StartTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, request.EndTime));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@filterID", SqlDbType.Int, request.ObjectID));
            cmd.Parameters.Add(DalFactory.GetDbParameter("@objectType", SqlDbType.Int, (int)request.ObjectType));
            // Extra parameters are bound only in the cases whose clause uses them, while @drawer
            // is bound whenever Drawer is positive.
            if (doLookedUpTools)
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@targetAction", SqlDbType.Int, (int)(request.TargetAction.Value)));
                cmd.Parameters.Add(DalFactory.GetDbParameter("@deviceId", SqlDbType.Int, request.DeviceLocationID.Value));
            }
            if (request.Drawer > 0)
            {
                cmd.Parameters.Add(DalFactory.GetDbParameter("@drawer", SqlDbType.Int, request.Drawer));
            }
            return cmd;
        }

        /// <summary>
        /// Obtains a DbCommand that filters event logs based on the request type.
        /// Location filtering will give you events that touch the provided location.
        /// Object filtering will give you the events that are applicable to the object type.
        /// </summary>
        /// <param name="selectQuery">Select statement to use</param>
        /// <param name="request">filter info</param>
        /// <returns>command to use for event log selection</returns>
        private DbCommand ConstructFilteredCommand(string selectQuery, WcfDbEventStreamRequest request)
        {
            // Forensics mode filters by object; every other request filters by location.
            return request.IsForensicsMode ?
                ConstructObjectFilteredCommand(selectQuery, request) :
                ConstructLocationFilteredCommand(selectQuery, request);
        }

        //---------------------------------------------------------------------------
        // GetDisplayByEventStreamRequest
        //---------------------------------------------------------------------------
        public List<EventDisplay> GetDisplayByEventStreamRequest(WcfDbEventStreamRequest request)
        {
            // The request's language becomes the column name for the localized action and status
            // texts.
            string selectQuery = this.DisplaySelectQuery(request.Language.ToCultureString());

            using (var command = ConstructFilteredCommand(selectQuery, request))
            {
                var values = new List<EventDisplay>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Each row is converted through the DISPLAY_ ordinals, so the list keeps
                        // the newest-first order of the filter's ORDER BY.
                        values.Add(ExtractDisplayFromDataReader(dr));
                    }
                }

                return values;
            }
        }       

        /// <summary>
        /// Both bounds are inclusive in SQL, and the action filter is then applied in C# to each
        /// row read, so every row in the range is transferred. An empty actionFilter returns an
        /// empty list, and a null one makes Contains throw ArgumentNullException.
        /// </summary>
        public List<WcfEventLog> GetByTimeRange(DateTime start, DateTime end, int[] actionFilter)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT * FROM EventLog WHERE EventTime >= @startTime AND EventTime <= @endTime", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, start));
                command.Parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, end));

                List<WcfEventLog> values = new List<WcfEventLog>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (actionFilter.Contains(Convert.ToInt32(dr["ActionID"])))
                        {
                            values.Add(ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Same as GetByTimeRange but over an inclusive ID range. For example, start 10 and end 20
        /// read IDs 10 through 20 and keep those whose ActionID is in the filter.
        /// </summary>
        public List<WcfEventLog> GetByIdRange(int start, int end, int[] actionFilter)
        {
            using (DbCommand command = DalFactory.GetDbCommand(
                @"SELECT * FROM EventLog WHERE ID >= @start AND ID <= @end", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@start", SqlDbType.Int, start));
                command.Parameters.Add(DalFactory.GetDbParameter("@end", SqlDbType.Int, end));

                List<WcfEventLog> values = new List<WcfEventLog>();

                using (DbDataReader dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        if (actionFilter.Contains(Convert.ToInt32(dr["ActionID"])))
                        {
                            values.Add(ReadEventLogFromSqlDataReader(dr));
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Reads columns by name, so it works with any SELECT * over EventLog whatever the column
        /// order. ID, EventTime, ActionId and DataType are converted without a check and throw
        /// InvalidCastException on NULL; every other field maps NULL to null.
        /// </summary>
        public static WcfEventLog ReadEventLogFromSqlDataReader(DbDataReader dr)
        {
            WcfEventLog values = new WcfEventLog
            {
                ID = Convert.ToInt32(dr["ID"]),
                EventTime = Convert.ToDateTime(dr["EventTime"]),
                Action = (LogActions)Convert.ToInt32(dr["ActionId"])
            };

            values.ToolId = Convert.IsDBNull(dr["ToolID"]) ? (int?)null : Convert.ToInt32(dr["ToolID"]);
            values.Drawer = Convert.IsDBNull(dr["Drawer"]) ? (int?)null : Convert.ToInt32(dr["Drawer"]);
            values.RoiID = Convert.IsDBNull(dr["RoiID"]) ? (int?)null : Convert.ToInt32(dr["RoiID"]);
            values.LocationSourceID = Convert.IsDBNull(dr["LocationSourceID"]) ? (int?)null : Convert.ToInt32(dr["LocationSourceID"]);
            values.LocationDestID = Convert.IsDBNull(dr["LocationDestID"]) ? (int?)null : Convert.ToInt32(dr["LocationDestID"]);
            values.LocationGenericID = Convert.IsDBNull(dr["LocationGenericID"]) ? (int?)null : Convert.ToInt32(dr["LocationGenericID"]);
            values.WorkOrder = Convert.IsDBNull(dr["WorkOrder"]) ? (string)null : Convert.ToString(dr["WorkOrder"]);
            values.ParentAffEmpID = Convert.IsDBNull(dr["ParentAffEmpID"]) ? (int?)null : Convert.ToInt32(dr["ParentAffEmpID"]);
            values.ParentSourceID = Convert.IsDBNull(dr["ParentSourceID"]) ? (int?)null : Convert.ToInt32(dr["ParentSourceID"]);
            values.ParentDestID = Convert.IsDBNull(dr["ParentDestID"]) ? (int?)null : Convert.ToInt32(dr["ParentDestID"]);
            values.ParentGroupID = Convert.IsDBNull(dr["ParentGroupID"]) ? (int?)null : Convert.ToInt32(dr["ParentGroupID"]);
            values.EmployeeId = Convert.IsDBNull(dr["EmployeeId"]) ? (int?)null : Convert.ToInt32(dr["EmployeeId"]);
            values.AffectedEmployeeId = Convert.IsDBNull(dr["AffectedEmployeeId"]) ? (int?)null : Convert.ToInt32(dr["AffectedEmployeeId"]);
            values.GroupID = Convert.IsDBNull(dr["GroupID"]) ? (int?)null : Convert.ToInt32(dr["GroupID"]);
            values.Quantity = Convert.IsDBNull(dr["Quantity"])  ? (decimal?)null : Convert.ToDecimal(dr["Quantity"]);
            values.DataType = (EventLogDataTypes)Convert.ToInt32(dr["DataType"]);
            values.DataIDWas = Convert.IsDBNull(dr["DataIdWas"]) ? (int?)null : Convert.ToInt32(dr["DataIdWas"]);
            values.DataIDIs = Convert.IsDBNull(dr["DataIdIs"]) ? (int?)null : Convert.ToInt32(dr["DataIdIs"]);
            values.Data = Convert.IsDBNull(dr["Data"]) ? (string)null : Convert.ToString(dr["Data"]);
            values.SessionID = Convert.IsDBNull(dr["SessionID"]) ? (int?)null : Convert.ToInt32(dr["SessionID"]);
            values.ProcessID = Convert.IsDBNull(dr["ProcessID"]) ? (int?)null : Convert.ToInt32(dr["ProcessID"]);
            values.DeviceID = Convert.IsDBNull(dr["DeviceID"]) ? (int?)null : Convert.ToInt32(dr["DeviceID"]);

            return values;
        }

        /// <summary>
        /// Produces an EventDisplay for an event object that need not be stored. The event's fields
        /// are bound as parameters into a one-row derived table, and the same joins as
        /// DisplaySelectQuery resolve the names. The request's filter is appended afterwards, so
        /// null comes back when the event falls outside it. The status text column is picked by the
        /// current UI culture's two-letter name, not by the request's language.
        /// </summary>
        public EventDisplay ConvertWcfEventToDisplayEvent(WcfEventLog wcfEvent, WcfDbEventStreamRequest request, TypeConverter typeConverter)
        {
            // Columns 0 to 13 of this select are read by ordinal below, so their order matters.
            var converted = 
                $@"SELECT
   COALESCE(mt.PartNumber, mt_mt.PartNumber) as PartNumber
  ,COALESCE(mt.Description, mt_mt.Description) as Description
  ,locSource.Name
  ,locDest.Name
  ,locGen.Name
  ,emp.DisplayName
  ,affEmp.DisplayName
  ,Groups.Name
  ,affEmpParentLoc.Name
  ,locSourceParent.Name
  ,locDestParent.Name
  ,locGroupParent.Name
  ,st_ct.{System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName} as Data_Id_String
  ,COALESCE(mt.ID, mt_mt.ID) as MasterToolID
FROM
  (SELECT 
      @eventTime AS EventTime
     ,@toolID AS ToolID
     ,@employeeID AS EmployeeID
     ,@affectedEmployeeID AS AffectedEmployeeID
     ,@locationSourceID AS LocationSourceID
     ,@locationDestID AS LocationDestID
     ,@locationGenericID AS LocationGenericID
     ,@groupID AS GroupID
     ,@ParentAffEmpID AS ParentAffEmpID
     ,@parentSourceID AS parentSourceID
     ,@parentDestID AS parentDestID
     ,@parentGroupID AS parentGroupID
     ,@dataType AS DataType
     ,@dataIDIs AS DataIdIs
     ,@dataIDWas AS DataIdWas) evts

  LEFT JOIN Tools ON Tools.ID = evts.ToolID
  LEFT JOIN MasterTools mt ON mt.ID = Tools.MasterToolID
  LEFT JOIN MasterTools mt_mt ON evts.DataType = {(int)EventLogDataTypes.MasterTools} AND mt_mt.ID = COALESCE(evts.DataIdIs, evts.DataIdWas)
  LEFT JOIN Locations locSource ON locSource.ID = evts.LocationSourceID
  LEFT JOIN Locations locDest ON locDest.ID = evts.LocationDestID
  LEFT JOIN LocationGenerics locGen ON locGen.ID = evts.LocationGenericID
  LEFT JOIN Employees emp ON emp.ID = evts.EmployeeID
  LEFT JOIN Employees affEmp ON affEmp.ID = evts.AffectedEmployeeID
  LEFT JOIN Groups ON Groups.ID = evts.GroupID
  LEFT JOIN Locations affEmpParentLoc ON affEmpParentLoc.ID = evts.ParentAffEmpID
  LEFT JOIN Locations locSourceParent ON locSourceParent.ID = evts.parentSourceID
  LEFT JOIN Locations locDestParent ON locDestParent.ID = evts.parentDestID
  LEFT JOIN Locations locGroupParent ON locGroupParent.ID = evts.parentGroupID
  LEFT JOIN StatusTypes st ON evts.DataType = {(int)EventLogDataTypes.StatusTypes} AND st.ID = evts.DataIdIs
  LEFT JOIN CustomText st_ct ON st_ct.ID = st.NameTextID";

            // ConstructFilteredCommand adds @startTime, @endTime and the filter parameters; the
            // event's own values are added after them, and their names must not clash with those.
            using (var command = ConstructFilteredCommand(converted, request))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@eventTime", SqlDbType.DateTime, wcfEvent.EventTime));
                command.Parameters.Add(DalFactory.GetDbParameter("@toolID", SqlDbType.Int, wcfEvent.ToolId ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@employeeID", SqlDbType.Int, wcfEvent.EmployeeId ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@affectedEmployeeID", SqlDbType.Int, wcfEvent.AffectedEmployeeId ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationSourceID", SqlDbType.Int, wcfEvent.LocationSourceID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationDestID", SqlDbType.Int, wcfEvent.LocationDestID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@locationGenericID", SqlDbType.Int, wcfEvent.LocationGenericID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@groupID", SqlDbType.Int, wcfEvent.GroupID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@ParentAffEmpID", SqlDbType.Int, wcfEvent.ParentAffEmpID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@parentSourceID", SqlDbType.Int, wcfEvent.ParentSourceID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@parentDestID", SqlDbType.Int, wcfEvent.ParentDestID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@parentGroupID", SqlDbType.Int, wcfEvent.ParentGroupID ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@dataType", SqlDbType.Int, wcfEvent.DataType));
                command.Parameters.Add(DalFactory.GetDbParameter("@dataIDIs", SqlDbType.Int, wcfEvent.DataIDIs ?? (object)DBNull.Value));
                command.Parameters.Add(DalFactory.GetDbParameter("@dataIDWas", SqlDbType.Int, wcfEvent.DataIDWas ?? (object)DBNull.Value));

                using (DbDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        int id = wcfEvent.ID;
                        DateTime logTime = wcfEvent.EventTime;
                        LogActions action = wcfEvent.Action;
                        // Unlike the stored-row path, the action text comes from the supplied
                        // TypeConverter in the current UI culture, not from EventLogActions.
                        string actionString = typeConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, wcfEvent.Action);
                        int? drawer = wcfEvent.Drawer;
                        int? RoiID = wcfEvent.RoiID;
                        int? toolID = wcfEvent.ToolId;
                        string partNo = Convert.IsDBNull(dr[0]) ? null : Convert.ToString(dr[0]);
                        string partName = Convert.IsDBNull(dr[1]) ? null : Convert.ToString(dr[1]);
                        int? locSourceID = wcfEvent.LocationSourceID;
                        string locSource = Convert.IsDBNull(dr[2]) ? null : Convert.ToString(dr[2]);
                        int? locDestID = wcfEvent.LocationDestID;
                        string locDest = Convert.IsDBNull(dr[3]) ? null : Convert.ToString(dr[3]);
                        int? locGenericID = wcfEvent.LocationGenericID;
                        string locGeneric = Convert.IsDBNull(dr[4]) ? null : Convert.ToString(dr[4]);
                        string workOrder = wcfEvent.WorkOrder;
                        int? employeeID = wcfEvent.EmployeeId;
                        // The name is chosen by whether the event has the ID, not by a DBNull
                        // check on the column, matching ExtractDisplayFromDataReader.
                        string employee = wcfEvent.EmployeeId != null ? Convert.ToString(dr[5]) : null;
                        int? affectedEmployeeID = wcfEvent.AffectedEmployeeId;
                        string affectedEmployee = wcfEvent.AffectedEmployeeId != null ? Convert.ToString(dr[6]) : null;
                        int? groupID = wcfEvent.GroupID;
                        string group = Convert.IsDBNull(dr[7]) ? null : Convert.ToString(dr[7]);
                        decimal? quantity = wcfEvent.Quantity;
                        EventLogDataTypes dataType = wcfEvent.DataType;
                        int? dataIDWas = wcfEvent.DataIDWas;
                        int? dataIDIs = wcfEvent.DataIDIs;
                        string data = wcfEvent.Data;
                        // added for location forensics
                        int? parentAffEmpId = wcfEvent.ParentAffEmpID;
                        // Parent location names go straight through Convert.ToString, so a missing
                        // name becomes an empty string.
                        string parentAffEmpName = Convert.ToString(dr[8]);
                        int? parentSrcLocId = wcfEvent.ParentSourceID;
                        string parentSrcLocName = Convert.ToString(dr[9]);
                        int? parentDstLocId = wcfEvent.ParentDestID;
                        // These indices reuse DISPLAY_ constants only for their numbers. In this
                        // select, DISPLAY_LOC_DEST_ID is 10 (locDestParent.Name),
                        // DISPLAY_LOC_DEST_NAME is 11 (locGroupParent.Name), DISPLAY_LOC_GEN_ID is
                        // 12 (Data_Id_String) and DISPLAY_LOC_GEN_NAME is 13 (MasterToolID).
                        // Renumbering those constants changes what is read here.
                        string parentDstLocName = Convert.ToString(dr[DISPLAY_LOC_DEST_ID]);
                        int? parentGrpLocId = wcfEvent.ParentGroupID;
                        string parentGrpLocName = Convert.ToString(dr[DISPLAY_LOC_DEST_NAME]);

                        int? sessionId = wcfEvent.SessionID;
                        int? processId = wcfEvent.ProcessID;
                        int? deviceId = wcfEvent.DeviceID;
                        string dataIdString = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_ID]) ? null : Convert.ToString(dr[DISPLAY_LOC_GEN_ID]);
                        int? masterToolId = Convert.IsDBNull(dr[DISPLAY_LOC_GEN_NAME]) ? (int?)null : Convert.ToInt32(dr[DISPLAY_LOC_GEN_NAME]);

                        // Arguments are positional apart from affectedEmployeeName, which is named
                        // in its own position, so the order must match the EventDisplay
                        // constructor exactly.
                        return new EventDisplay(
                            id, logTime, action, actionString,
                            drawer, RoiID, toolID, partNo, partName,
                            locSourceID, locSource, locDestID, locDest, locGenericID, locGeneric, workOrder,
                            employeeID, employee, affectedEmployeeID, affectedEmployeeName: affectedEmployee, groupID, group,
                            quantity, (int)dataType, dataIDWas, dataIDIs, data,
                            parentAffEmpId, parentAffEmpName,
                            parentSrcLocId, parentSrcLocName,
                            parentDstLocId, parentDstLocName,
                            parentGrpLocId, parentGrpLocName,
                            sessionId, processId, deviceId, dataIdString, masterToolId);
                    }
                    // The derived table always has one row and every join is LEFT, so no row here
                    // means the appended WHERE clause excluded the event.
                    return null;
                }
            }
        }

        /// <summary>
        /// Trims the original string to the max length for workorder
        /// </summary>
        /// <param name="original">Value to trim</param>
        /// <returns>Null if null otherwise the given value, trimmed to length if needed</returns>
        private static string GetValidWorkOrder(string original)
        {
            // A null input makes the lifted comparison false, and then ?. returns null. For
            // example, "WO-1" is returned as is, a 50-character value is returned unchanged, and a
            // 51-character one is cut to its first 50.
            if(original?.Length <= WORK_ORDER_MAX_LENGTH)
            {
                return original;
            }
            return original?.Substring(0, WORK_ORDER_MAX_LENGTH);
        }

        /// <summary>
        /// Returns true when at least one event row refers to this ROI, and false when none does.
        /// </summary>
        public bool HasReferenceToRoiID(int roiId)
        {
            const string query = @"SELECT * FROM EventLog el WHERE el.ROIID = @roiID";

            using (DbCommand command = DalFactory.GetDbCommand(query, this.mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@roiID", SqlDbType.Int, roiId));
                using (DbDataReader dr = command.ExecuteReader())
                {
                    // Only the first row is read, and its columns are ignored; finding any row is
                    // enough.
                    if (dr.Read())
                    {
                        return true;
                    }
                    return false;
                }
            }
        }
    }
}
