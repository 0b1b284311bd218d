/*
 * Reads event log rows into WcfEventLog objects, one object per row, taken from the columns in
 * ColumnNames. FilterByEventTime and FilterBy build lists of SQL conditions and parameters, raise
 * early dates to the SQL Server datetime minimum, and pass everything to the base query methods.
 * FilterBy can restrict events to a location subtree through joins on the LocationsClosure table.
 * It sends extended filters under the "employee" root to an employee getter that is joined only on
 * demand; the cleanup action that adds the join also removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
    public class WcfEventLogGetter : AbstractGetter<WcfEventLog>
    {
        /// <summary>
        /// This stays null until an "employee" extended filter needs the join, and it returns to
        /// null when the cleanup action runs.
        /// </summary>
        private WcfEmployeeGetter mWcfEmployeeGetter;

        public WcfEventLogGetter(
            DbConnection dbConnection,
            string inheritedAlias = null,
            string leftJoinToParent = null
        ) : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
        }

        public override string Table => "EventLog";

        protected override string LocalAlias => "el";

        /// <summary>
        /// These are the columns ExtractFromDataReader reads back by name. A column added here also
        /// needs a matching read there.
        /// </summary>
        protected override List<string> ColumnNames { get; } = new List<string>()
        {
            "ID", "EventTime", "ActionId", "ToolID", "Drawer", "RoiID", "LocationSourceID", "LocationDestID", "LocationGenericID",
            "WorkOrder", "ParentAffEmpID", "ParentSourceID", "ParentDestID", "ParentGroupID", "EmployeeId", "AffectedEmployeeId",
            "GroupID", "Quantity", "DataType", "DataIdWas", "DataIdIs", "Data", "SessionID", "ProcessID", "DeviceID"
        };

        /// <summary>
        /// The employee join is added at most once. An undo action is returned only to the call
        /// that added the join, and later calls return null, so only that first cleanup removes it.
        /// </summary>
        private Action IncludeEmployeeGetterJoin()
        {
            if(mWcfEmployeeGetter == null)
            {
                // The employee getter is joined on its ID matching this row's EmployeeId.
                mWcfEmployeeGetter = new WcfEmployeeGetter(mDbConnection, Alias, $"ID = {Alias}.EmployeeId");
                JoinedGetters.Add(mWcfEmployeeGetter);

                return () =>
                {
                    // The null check makes a second run of the cleanup action harmless.
                    if (mWcfEmployeeGetter != null)
                    {
                        JoinedGetters.Remove(mWcfEmployeeGetter);
                        mWcfEmployeeGetter = null;
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// Only the root "employee" is handled here; any other root returns null. The join is
        /// registered before delegating so that the employee getter's alias exists in the query
        /// when its filters refer to it.
        /// </summary>
        internal override Action GetExtendedFilteringHandler(
            string parameterRoot,
            List<string> parameterResidualPath,
            string filterValue,
            List<string> filters,
            List<DbParameter> parameters,
            List<string> additionalJoins,
            List<Action> cleanupTasks
        )
        {
            if(parameterRoot == "employee")
            {
                // This may add a null cleanup entry when the join already exists.
                cleanupTasks.Add(IncludeEmployeeGetterJoin());
                return mWcfEmployeeGetter.GetExtendedFilteringHandler(parameterResidualPath, filterValue, filters, parameters, additionalJoins, cleanupTasks);
            }

            return null;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public List<WcfEventLog> FilterByEventTime(
            DateTime start,
            DateTime end
        )
        {
            // SqlDateTime.MinValue is 1753-01-01, the earliest value the SQL datetime type
            // accepts. An end before it can match nothing, so an empty list is returned without
            // querying.
            if (end < SqlDateTime.MinValue.Value)
            {
                return new List<WcfEventLog>();
            }
            // An earlier start, such as DateTime.MinValue, is raised to 1753-01-01 so that the
            // parameter is valid for the datetime type.
            if (start < SqlDateTime.MinValue.Value)
            {
                start = SqlDateTime.MinValue.Value;
            }

            List<string> filters = new List<string>()
            {
                Alias + ".EventTime >= @startTime",
                Alias + ".EventTime <= @endTime"
            };
            List<DbParameter> parameters = new List<DbParameter>()
            {
                DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, start),
                DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, end)
            };

            string query = GetDbQuery(filters);
            return Get(query, parameters);
        }

        /// <summary>
        /// Each non-null argument adds one condition, and the conditions are combined by the base
        /// query. count is set on every return path.
        /// </summary>
        public List<WcfEventLog> FilterBy(
            int offset,
            int limit,
            out int count,
            List<int> actions = null,
            int? startId = null,
            int? endId = null,
            DateTime? startDate = null,
            DateTime? endDate = null,
            int? locationId = null,
            int? employeeId = null,
            string workOrder_search = null,
            List<KeyValuePair<string, string>> extendedFiltering = null
        )
        {
            List<string> additionalJoins = new List<string>();
            List<string> filters = new List<string>();
            List<DbParameter> parameters = new List<DbParameter>();

            // The action ids are integers written straight into the SQL: actions [3, 5] become
            // "{Alias}.ActionId IN (3, 5)". A null or empty list adds no condition.
            if (actions?.Count > 0)
            {
                filters.Add(Alias + ".ActionId IN (" + string.Join(", ", actions) + ")");
            }
            // The start and end ids form an inclusive range, and either bound may be given alone.
            if (startId != null)
            {
                filters.Add(Alias + ".ID >= @startId");
                parameters.Add(DalFactory.GetDbParameter("@startId", SqlDbType.Int, startId));
            }
            if (endId != null)
            {
                filters.Add(Alias + ".ID <= @endId");
                parameters.Add(DalFactory.GetDbParameter("@endId", SqlDbType.Int, endId));
            }
            if (startDate != null)
            {
                // A start date before 1753-01-01 is raised to that minimum rather than rejected.
                if(startDate < SqlDateTime.MinValue.Value)
                {
                    startDate = SqlDateTime.MinValue.Value;
                }

                filters.Add(Alias + ".EventTime >= @startTime");
                parameters.Add(DalFactory.GetDbParameter("@startTime", SqlDbType.DateTime, startDate));
            }
            if (endDate != null)
            {
                // An end date before the datetime minimum cannot match any row, so count is 0 and
                // an empty list is returned before any query runs.
                if(endDate < SqlDateTime.MinValue.Value)
                {
                    count = 0;
                    return new List<WcfEventLog>();
                }

                filters.Add(Alias + ".EventTime <= @endTime");
                parameters.Add(DalFactory.GetDbParameter("@endTime", SqlDbType.DateTime, endDate));
            }
            // No location condition is added when locationId is EventLog.ROOT_LOCATION_ID.
            if (locationId != null && locationId != EventLog.ROOT_LOCATION_ID)
            {
                // Each LEFT JOIN tests one of the six location columns against the closure table
                // with @locationId as ancestor. A column that is null or outside the subtree
                // leaves that join's Ancestor null.
                additionalJoins.Add($@"
                    LEFT JOIN LocationsClosure AS treeLs ON treeLs.Ancestor = @locationId AND treeLs.Descendant = {Alias}.LocationSourceID
                    LEFT JOIN LocationsClosure AS treePae ON treePae.Ancestor = @locationId AND treePae.Descendant = {Alias}.ParentAffEmpID
                    LEFT JOIN LocationsClosure AS treePs ON treePs.Ancestor = @locationId AND treePs.Descendant = {Alias}.ParentSourceID
                    LEFT JOIN LocationsClosure AS treePd ON treePd.Ancestor = @locationId AND treePd.Descendant = {Alias}.ParentDestID
                    LEFT JOIN LocationsClosure AS treePg ON treePg.Ancestor = @locationId AND treePg.Descendant = {Alias}.ParentGroupID
                    LEFT JOIN LocationsClosure AS treeLd ON treeLd.Ancestor = @locationId AND treeLd.Descendant = {Alias}.LocationDestID
                    ");
                // An event is kept if any one of its six location columns matched the subtree.
                filters.Add(@"(
	                treeLs.Ancestor IS NOT NULL
	                OR treePae.Ancestor IS NOT NULL
	                OR treePs.Ancestor IS NOT NULL
	                OR treePd.Ancestor IS NOT NULL
	                OR treePg.Ancestor IS NOT NULL
	                OR treeLd.Ancestor IS NOT NULL
	                )");
                // The six joins share this one @locationId parameter.
                parameters.Add(DalFactory.GetDbParameter("@locationId", SqlDbType.Int, locationId));
            }
            if (employeeId != null)
            {
                filters.Add(Alias + ".EmployeeId = @employeeId");
                parameters.Add(DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
            }
            if (!string.IsNullOrEmpty(workOrder_search))
            {
                // The search value is passed unchanged and no wildcards are added, so without a %
                // supplied by the caller the LIKE acts as an exact match.
                filters.Add(Alias + ".WorkOrder LIKE @workOrder_search");
                parameters.Add(DalFactory.GetDbParameter("@workOrder_search", SqlDbType.NVarChar, workOrder_search));
            }

            (List<WcfEventLog> items, int total) = ExtendedFilteringWrapper(extendedFiltering, () => GetAll(
                offset, limit, additionalJoins, null, filters, parameters
            ), filters, parameters, additionalJoins);
            // The GetAll lambda refers to the same filters, parameters and joins lists passed to
            // ExtendedFilteringWrapper, so whatever has been added to them when the lambda runs is
            // included. The wrapper returns the page together with the total row count.
            count = total;
            return items;
        }

        /// <summary>
        /// A row with a null ID gives null. ActionId and DataType are read as non-null ints and
        /// cast to their enums, while every other id column may be null.
        /// </summary>
        public override WcfEventLog ExtractFromDataReader(DbDataReader dr)
        {
            int? thisId = ReadNullableInt(dr, "ID");
            if (thisId is null)
            {
                return null;
            }

            WcfEventLog thisItem = new WcfEventLog
            {
                ID = thisId.Value,
                EventTime = ReadDateTime(dr, "EventTime"),
                Action = (ToolControlSystem.Enums.LogActions)ReadInt(dr, "ActionId"),
                ToolId = ReadNullableInt(dr, "ToolID"),
                Drawer = ReadNullableInt(dr, "Drawer"),
                RoiID = ReadNullableInt(dr, "RoiID"),
                LocationSourceID = ReadNullableInt(dr, "LocationSourceID"),
                LocationDestID = ReadNullableInt(dr, "LocationDestID"),
                LocationGenericID = ReadNullableInt(dr, "LocationGenericID"),
                WorkOrder = ReadString(dr, "WorkOrder"),
                ParentAffEmpID = ReadNullableInt(dr, "ParentAffEmpID"),
                ParentSourceID = ReadNullableInt(dr, "ParentSourceID"),
                ParentDestID = ReadNullableInt(dr, "ParentDestID"),
                ParentGroupID = ReadNullableInt(dr, "ParentGroupID"),
                EmployeeId = ReadNullableInt(dr, "EmployeeId"),
                AffectedEmployeeId = ReadNullableInt(dr, "AffectedEmployeeId"),
                GroupID = ReadNullableInt(dr, "GroupID"),
                Quantity = ReadNullableDecimal(dr, "Quantity"),
                DataType = (ToolControlSystem.Enums.EventLogDataTypes)ReadInt(dr, "DataType"),
                DataIDWas = ReadNullableInt(dr, "DataIdWas"),
                DataIDIs = ReadNullableInt(dr, "DataIdIs"),
                Data = ReadString(dr, "Data"),
                SessionID = ReadNullableInt(dr, "SessionID"),
                ProcessID = ReadNullableInt(dr, "ProcessID"),
                DeviceID = ReadNullableInt(dr, "DeviceID")
            };

            return thisItem;
        }
    }
}
