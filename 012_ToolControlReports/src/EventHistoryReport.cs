/*
 * Builds the event-history report: the constructor fills the column tree under RootNode, and the
 * query overrides supply the FROM, JOIN, WHERE and ORDER BY pieces of its SQL. While
 * EventLogUpdateWrapper runs, mEventLogUpdate is set, and the FROM and action-join pieces swap the
 * EventLog and EventLogActions tables for one-row derived tables built from parameters. That lets
 * the same query text render a single incoming event with the same aliases. A current location
 * other than the root adds LocationsClosure joins and a matching WHERE condition, unless the
 * forensics node is active. The nested EventLogIds class parses the comma-joined id string that
 * its own GetSelectClause asks SQL to build.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;

using Common;

using Database;

using Reports;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

using ToolControlReports.Nodes;

using Database.Update;


namespace ToolControlReports
{
    public class EventHistoryReport : AbstractReport
    {
        public override ReportTypes ReportType { get; } = ReportTypes.EventHistory;

        /// <summary>
        /// Holds the single event being rendered during EventLogUpdateWrapper and is null at all
        /// other times; while it is null, the FROM and action-join helpers return null and the real
        /// tables are used.
        /// </summary>
        private WcfEventLog mEventLogUpdate;

        /// <summary>
        /// When a root node is passed in, it is reused as is and no columns are built, so any
        /// EventForensicsNode must already be among its children for the forensics features to find
        /// one.
        /// </summary>
        public EventHistoryReport(WcfReportRequestData request,
            ReportTreeNode rootNode, bool enableUiFeatures)
            : base(request)
        {
            Description = GUIStrings.EventHistoryDescription;

            if (rootNode != null)
            {
                RootNode = rootNode;

                return;
            }

            // The event-time filter starts at the past-24-hours default from
            // EventTimeFilterDefault.
            var filt = new ReportDateTimeFilter(false, true)
            {
                ReportInterval = (int)EventTimeFilterDefault.Option,
                TimeLength = EventTimeFilterDefault.TimeLength
            };
            var eventTimeColumn = new ReportTreeNode(RootNode, ReportHeadersEnum.EventTime, true, 1.6f, filt, true, null, true, null, null, null, false, true)
            {
                ClearFilterDefaultOverride = (rhf) =>
                {
                    if (rhf is ReportDateTimeFilter dtf)
                    {
                        dtf.ReportInterval = (int)EventTimeFilterDefault.Option;
                        dtf.TimeLength = EventTimeFilterDefault.TimeLength;
                    }
                }
            };
            ToolTreeNode toolRoot = new ToolTreeNode(RootNode, true, null, request, enableUiFeatures, false, false);
            // The tool group adds its own columns, and the tool's drawer is deselected by default
            // here (the event's own drawer is a column of its own). First() throws if that group
            // has no Drawer child.
            toolRoot.Children.First(t => t.ColumnHeader == ReportHeadersEnum.Drawer).ColumnSelected = false;

            var childList = new List<ReportTreeNode>
            {
                eventTimeColumn,
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventAction, true, 1f, new ReportListFilter(ReportHeadersEnum.EventAction, request, enableUiFeatures), true, null, true),
                toolRoot,
                new EmployeeTreeNode(RootNode, true, null, request, enableUiFeatures),
                new AffectedEmployeeTreeNode(RootNode, true, null, request, enableUiFeatures),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ParentSourceLocation, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.SourceLocation, true, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ParentDestLocation, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.DestLocation, true, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ParentAffectedEmployee, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ParentGroupLocation, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GroupName, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.GenericLocation, true, 0.5f, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventDrawer, true, 0.5f, new ReportIntFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventWorkOrder, false, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventQuantity, false, 1f, new ReportFloatFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.DataType, false, HeaderWidthSmall, new ReportIntFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.DataWas, false, HeaderWidthSmall, new ReportIntFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.DataIs, false, HeaderWidthSmall, new ReportIntFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.Data, true, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventLogInfo, true, HeaderWidthSmall, new ReportStringFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.ProcessId, false, HeaderWidthSmall, new ReportIntFilter(), true),
                new ReportTreeNode(RootNode, ReportHeadersEnum.EventLogIds, false, HeaderWidthSmall, new ReportStringFilter(), true, null, true, null, null, null, false, false, true)
            };
            // The forensics node is added last; BuildWhereList and ActivateForensicsMode find it
            // by its type among RootNode.Children, not by its position.
            childList.Add(new EventForensicsNode(RootNode));

            // The finished list is assigned to Children as one new collection through the
            // UI-thread helper, rather than being added to the existing collection node by node.
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => RootNode.Children =
                new ObservableCollectionRange<ReportTreeNode>(childList));
        }

        // Default option for the Report Filter Interval for the Event History Report is 'Past 24 Hours'
        public static (ReportIntervalOptions Option, TimeSpan TimeLength) EventTimeFilterDefault
            => (ReportIntervalOptions.InTheLastXDays, TimeSpan.FromHours(24));

        /// <summary>
        /// Both branches alias the source as el, so every join and filter that refers to el works
        /// the same for the real table and for the one-row update.
        /// </summary>
        protected override string GetQueryFromClause(List<DbParameter> parameters)
        {
            return GetEventLogUpdateFromClause(parameters) ?? "EventLog AS el";
        }

        /// <summary>
        /// The action join falls back to EventLogActions unless an update is in progress. Tags join
        /// only when a tool row exists. Compartments joins on 0 = 1, so the compt alias exists but
        /// its columns are always NULL. StatusTypes matches only rows whose DataType is 13, keyed
        /// by DataIdIs. The parent subquery attaches by ChildId.
        /// </summary>
        protected override string GetQueryTableJoinsClause(List<DbParameter> parameters)
        {
            string clause =
$@" 
 INNER JOIN {GetEventLogUpdateLogActionsJoinString(parameters) ?? "EventLogActions AS ela ON el.ActionID = ela.ActionID"} 
 LEFT JOIN Tools AS t ON el.ToolID = t.ID
 LEFT JOIN Tags as tag ON t.ID IS NOT NULL AND t.ID = tag.ToolID
 LEFT JOIN Pockets AS pkt ON pkt.ID = t.ID
 LEFT JOIN Compartments as compt ON 0 = 1 
 LEFT JOIN MasterTools AS mt ON t.MasterToolID = mt.ID
 LEFT JOIN Employees AS e ON el.EmployeeID = e.ID
 LEFT JOIN Employees AS ae ON el.AffectedEmployeeID = ae.ID
 LEFT JOIN Locations AS psl ON el.ParentSourceID = psl.ID
 LEFT JOIN Locations AS sl ON el.LocationSourceID = sl.ID
 LEFT JOIN Locations AS pdl ON el.ParentDestID = pdl.ID
 LEFT JOIN Locations AS dl ON el.LocationDestID = dl.ID
 LEFT JOIN Locations AS pael ON el.ParentAffEmpID = pael.ID
 LEFT JOIN Locations AS pgl ON el.ParentGroupID = pgl.ID
 LEFT JOIN Groups AS g ON el.GroupID = g.ID
 LEFT JOIN StatusTypes st ON el.DataType = 13 AND st.ID = el.DataIdIs
 LEFT JOIN CustomText st_ct ON st_ct.ID = st.NameTextID
 LEFT JOIN LocationGenerics AS lg ON el.LocationGenericID = lg.ID
LEFT JOIN
(
    {ToolParentNode.ToolParentQuery}
) AS parent ON t.ID = ChildId
";

            // For a non-root location, one parameter is added and reused in six closure joins, one
            // per location column of the event. They are LEFT joins, so no row is dropped here;
            // the filtering happens in BuildWhereList, which tests these six aliases.
            if (mRequest.CurrentLocationId != EventLog.ROOT_LOCATION_ID)
            {
                var param = "@join_currentlocationid";
                parameters.Add(DalFactory.GetDbParameter(param, SqlDbType.Int, mRequest.CurrentLocationId));
                clause +=
$@"
LEFT JOIN LocationsClosure AS treeLs ON treeLs.Ancestor = {param} AND treeLs.Descendant = el.LocationSourceID
LEFT JOIN LocationsClosure AS treePae ON treePae.Ancestor = {param} AND treePae.Descendant = el.ParentAffEmpID
LEFT JOIN LocationsClosure AS treePs ON treePs.Ancestor = {param} AND treePs.Descendant = el.ParentSourceID
LEFT JOIN LocationsClosure AS treePd ON treePd.Ancestor = {param} AND treePd.Descendant = el.ParentDestID
LEFT JOIN LocationsClosure AS treePg ON treePg.Ancestor = {param} AND treePg.Descendant = el.ParentGroupID
LEFT JOIN LocationsClosure AS treeLd ON treeLd.Ancestor = {param} AND treeLd.Descendant = el.LocationDestID
";
            }

            return clause;
        }

        /// <summary>
        /// Forensics mode takes precedence, so when it is active the location-tree condition is
        /// left out even though its joins were added. Otherwise, for a non-root location, a row is
        /// kept if any one of its six locations lies under the current location. In both cases the
        /// base filters for the headers are appended. A missing forensics node gives null, which
        /// the ?. check treats as inactive.
        /// </summary>
        protected override IEnumerable<string> BuildWhereList(List<ReportHeader> headers, List<DbParameter> parameters)
        {
            var forensicsNode = RootNode.Children.FirstOrDefault(cn => cn is EventForensicsNode)
                                as EventForensicsNode;

            if (forensicsNode?.IsActive == true)
            {
                return new List<string>
                {
                    forensicsNode.GetSqlWhereFilter("el", "mt", parameters),
                }.Concat(base.BuildWhereList(headers, parameters));
            }
            else if (mRequest.CurrentLocationId != EventLog.ROOT_LOCATION_ID)
            {
                return new List<string>
                {
                    "(treeLs.Ancestor IS NOT NULL\r\n" +
                    "                            OR treePae.Ancestor IS NOT NULL\r\n" +
                    "                            OR treePs.Ancestor IS NOT NULL\r\n" +
                    "                            OR treePd.Ancestor IS NOT NULL\r\n" +
                    "                            OR treePg.Ancestor IS NOT NULL\r\n" +
                    "                            OR treeLd.Ancestor IS NOT NULL)"
                }.Concat(base.BuildWhereList(headers, parameters));
            }
            else
            {
                return base.BuildWhereList(headers, parameters);
            }
        }

        /// <summary>
        /// Rows are always ordered newest first; the selected headers play no part in the ordering.
        /// </summary>
        protected override IEnumerable<string> BuildOrderByList()
        {
            return new List<string>
            {
                "el.EventTime DESC"
            };
        }

        // These are being used to keep the running updated view synced with the displayed screen.
        public void EventLogUpdateWrapper(WcfEventLog[] updates, Action action)
        {
            try
            {
                foreach (var update in updates)
                {
                    mEventLogUpdate = update;
                    action?.Invoke();
                }
            }
            finally
            {
                mEventLogUpdate = null;
            }
        }

        private string GetEventLogUpdateFromClause(List<DbParameter> parameters)
        {
            if (mEventLogUpdate == null)
            {
                return null;
            }

            // The parameters are added to the caller's list, so the list must reach the command
            // along with the returned SQL.
            parameters.Add(DalFactory.GetDbParameter("@eventLogID", SqlDbType.Int, mEventLogUpdate.ID));
            parameters.AddRange(EventLogDb.GetParameters(mEventLogUpdate));

            string fromClause =
$@"(SELECT
                  @eventLogID AS ID
                 ,@actionID AS ActionID
                 ,@eventTime AS EventTime
                 ,@toolID AS ToolID
                 ,@drawer AS Drawer
                 ,@employeeID AS EmployeeID
                 ,@affectedEmployeeID AS AffectedEmployeeID
                 ,@locationSourceID AS LocationSourceID
                 ,@locationDestID AS LocationDestID
                 ,@locationGenericID AS LocationGenericID
                 ,@groupID AS GroupID
                 ,@parentAffEmpID AS ParentAffEmpID
                 ,@parentSourceID AS ParentSourceID
                 ,@parentDestID AS ParentDestID
                 ,@parentGroupID AS ParentGroupID
                 ,@workOrder AS WorkOrder
                 ,@dataType AS DataType
                 ,@dataIDIs AS DataIdIs
                 ,@dataIDWas AS DataIdWas
                 ,@data AS Data
                 ,@roiID AS RoiID
                 ,@sessionID AS SessionID
                 ,@processID AS ProcessID
                 ,@deviceID AS DeviceID
            ) el";

            return fromClause;
        }

        /// <summary>
        /// The action table is replaced by one row holding the localized action name, looked up as
        /// the resource "LogActions_" plus the action, in the request language. The column is named
        /// by the culture's two-letter ISO code; for a request language of "de", the column is de.
        /// An unknown culture name makes the CultureInfo constructor throw.
        /// </summary>
        private string GetEventLogUpdateLogActionsJoinString(List<DbParameter> parameters)
        {
            if (mEventLogUpdate == null)
            {
                return null;
            }

            CultureInfo culture = new CultureInfo(mRequest.TwoLetterLanguage);
            string actionString = EnumStrings.ResourceManager.GetString($"{"LogActions"}_{mEventLogUpdate.Action}", culture);
            parameters.Add(DalFactory.GetDbParameter("@actionString", SqlDbType.NVarChar, actionString));

            return $"(SELECT @actionString AS {culture.TwoLetterISOLanguageName}) AS ela";
        }

        /// <summary>
        /// Activation is passed on to the existing forensics node, which is then returned. With no
        /// such node, an error is logged and null is returned, so callers must check for null.
        /// </summary>
        public EventForensicsNode ActivateForensicsMode(EventLogDataTypes type, int itemId, int drawer,
            int? deviceLocationId, LocationTypes? deviceLocationType, string displayLabel, Action cancelCallback)
        {
            EventForensicsNode forensicsNode = RootNode.Children.FirstOrDefault(cn => cn is EventForensicsNode)
                                            as EventForensicsNode;
            if (forensicsNode != null)
            {
                forensicsNode.ActivateForensicsMode(
                    type, itemId, drawer, deviceLocationId, deviceLocationType, displayLabel, cancelCallback);
                return forensicsNode;
            }

            Log.Write(Log.Type.Error, $"No {nameof(EventForensicsNode)} found.");
            return null;
        }

        /// <summary>
        /// Decodes one comma-separated id string per event. The enum's member order is each value's
        /// position in the string, and its member names are the SQL column names used in
        /// GetSelectClause. Reordering or renaming a member therefore changes both sides.
        /// </summary>
        public class EventLogIds
        {
            private const char STRING_DELIMITER = ',';
            /// <summary>
            /// SQL writes this value in place of a NULL column, and LoadDeserializeIds turns it
            /// back into null.
            /// </summary>
            private const int NULL_SENTINEL = -1;

            public enum EventLogIdColumns
            {
                ID,
                SessionID,
                DeviceID,
                Drawer,
                ActionID,
                RoiID,
                LocationSourceID,
                LocationDestID,
                EmployeeID,
                AffectedEmployeeID,
                GroupID,
                DataType,
                DataIdWas,
                DataIdIs,
            }

            /// <summary>
            /// After construction, there is exactly one entry for every enum member; the value is
            /// null where the id was missing, unparsable or the sentinel.
            /// </summary>
            public Dictionary<EventLogIdColumns, int?> Items = new Dictionary<EventLogIdColumns, int?>();

            public EventLogIds(string eventIdsString, int? toolID, DateTime eventTime)
            {
                ToolID = toolID;
                EventTime = eventTime;
                LoadDeserializeIds(eventIdsString);
            }

            public int? ToolID { get; }
            public DateTime EventTime { get; }

            /// <summary>
            /// Example: "12,-1,7" gives ID = 12, SessionID = null because of the sentinel, DeviceID
            /// = 7, and null for every later column because the string is too short. A null string
            /// leaves info null, so every entry is null. Add would throw on a repeated key, but
            /// this method runs only once, from the constructor.
            /// </summary>
            private void LoadDeserializeIds(string serializedIds)
            {
                string[] info = serializedIds?.Split(STRING_DELIMITER);

                // add declared items to the dictionary. This allows us to check if the version of EventHistory is
                // older than the version expected by looking for items that were not loaded.
                EnumHelpers.DoForAll<EventLogIdColumns>(col =>
                {
                    if (info?.Length > (int)col
                        && int.TryParse(info[(int)col], out var result)
                        && result != NULL_SENTINEL)
                    {
                        Items.Add(col, result);
                    }
                    else
                    {
                        Items.Add(col, null);
                    }
                });
            }

            /// <summary>
            /// For each enum member, the list gets COALESCE(alias.column, '-1') followed by the
            /// quoted delimiter. For the alias el, that starts COALESCE(el.ID, '-1'), ',',
            /// COALESCE(el.SessionID, '-1'). The list is then handed to DalFactory.CONCAT.
            /// </summary>
            public static string GetSelectClause(string tableAlias)
            {
                // SQL Server delimiters need to be single quotes
                string sqlStringDelimiter = $"'{STRING_DELIMITER}'";
                List<string> stringsToConcat = new List<string>();

                EnumHelpers.DoForAll<EventLogIdColumns>(col =>
                {
                    stringsToConcat.Add($"COALESCE({tableAlias}.{col}, '{NULL_SENTINEL}')");
                    stringsToConcat.Add(sqlStringDelimiter);
                });

                // Dropping the trailing delimiter leaves one delimiter fewer than the number of
                // columns, which matches the positions that LoadDeserializeIds reads back.
                stringsToConcat.RemoveAt(stringsToConcat.Count - 1); // removes the last delimiter
                return DalFactory.CONCAT(stringsToConcat);
            }
        }
    }
}
