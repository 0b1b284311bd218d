/*
 * Turns the rows behind a report grid into hot link menu options for tools, tool cribs, locations,
 * employees, event log entries and tool status. One constructor takes a single row, which
 * GetPrimaryNavigationOption reads. The other takes a list of rows, which GetHotLinkOptions walks.
 * Both constructors fill one column-name-to-ordinal map, which every ExtractValue call uses to
 * read cells by the name of a ReportHeadersEnum value. The primary option may query the database
 * to decide between a tool link and a gage link.
 */
using Common;
using Database;
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ToolControlReports.EventHistoryReport;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Reports
{
    public class ReportRowDataHotLinkListProvider : IHotLinkListProviderPlusNavigation
    {
        /// <summary>
        /// Compared with the event's ActionID to decide whether a Related link to the event's
        /// destination location is added.
        /// </summary>
        private const int LocationEventType = 36880;
        /// <summary>
        /// Compared with the event's ActionID to decide whether a Related link to the event's
        /// employee is added.
        /// </summary>
        private const int PersonnelEventType = 10240;

        private readonly DataRowView mDataRow;
        private readonly List<DataRowView> mDataRows;
        /// <summary>
        /// Filled once by a constructor. Ordinals taken from the first row's table are used for
        /// every row that is read later.
        /// </summary>
        private readonly Dictionary<string, int> mColumnIndexes = new Dictionary<string, int>();

        /// <summary>
        /// Used for primary navigation; mDataRows stays null with this constructor.
        /// </summary>
        public ReportRowDataHotLinkListProvider(DataRowView dataRow)
        {
            mDataRow = dataRow;
            LoadColumnIndexes(mDataRow);
        }

        public ReportRowDataHotLinkListProvider(List<DataRowView> dataRows)
        {
            mDataRows = dataRows;
            // An empty list gives FirstOrDefault null, which leaves the map empty, so every
            // ExtractValue call returns its default.
            LoadColumnIndexes(dataRows.FirstOrDefault());
        }

        private void LoadColumnIndexes(DataRowView dataRow)
        {
            if (dataRow != null)
            {
                foreach (DataColumn column in dataRow.Row.Table.Columns)
                {
                    mColumnIndexes.Add(column.ColumnName, column.Ordinal);
                }
            }
        }

        /// <summary>
        /// A missing column or a DBNull cell yields defaultValue. Otherwise the boxed cell is cast
        /// straight to T, which unboxes, so the cell's stored type must match T exactly. A long
        /// cell read as int throws InvalidCastException.
        /// </summary>
        private T ExtractValue<T>(DataRowView dataRow, ReportHeadersEnum header, T defaultValue)
        {
            int columnIndex;
            if (mColumnIndexes.TryGetValue(header.ToString(), out columnIndex))
            {
                var value = dataRow.Row.ItemArray[columnIndex];
                if (!Convert.IsDBNull(value))
                {
                    return (T)value;
                }
            }
            return defaultValue;
        }

        private int ExtractValue(DataRowView dataRow, ReportHeadersEnum header)
        {
            // -1 is the "no value" marker that the callers compare against.
            return ExtractValue(dataRow, header, -1);
        }

        /// <summary>
        /// Returns a Tool jump link when the row has a tool id, a Location jump link when it has
        /// only a location id, and null otherwise. A master tool is the one case that opens its
        /// gage instead of the tool.
        /// </summary>
        public HotLinkOption GetPrimaryNavigationOption(System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            if (mDataRow != null)
            {
                var toolId = ExtractValue(mDataRow, ReportHeadersEnum.ToolID);
                var wcfToolId = ExtractValue(mDataRow, ReportHeadersEnum.ToolHomeLocationID);
                var gageId = ExtractValue(mDataRow, ReportHeadersEnum.ToolDeviceID, -1);

                if (toolId != -1)
                {
                    // When the tool's home and device locations differ, the tool may be a master
                    // tool whose link should open the gage at its device location instead.
                    if (wcfToolId != gageId)
                    {
                        // Any failure in the connection or the lookup is only logged, and control
                        // falls through to the plain tool link.
                        try
                        {
                            WcfMasterTool masterTool;
                            // The connection is opened and disposed around a single lookup by tool
                            // id.
                            using (var con = DalFactory.GetDbConnection(dbConnectionString))
                            {
                                con.Open();
                                var masterToolGetter = new WcfMasterToolGetter(con, null);
                                masterTool = masterToolGetter.GetByToolId(toolId);
                            }

                            if (masterTool != null && masterTool.IssueBehavior == IssueBehavior.MasterTool)
                            {
                                // The gage link passes the device location id as both of its id
                                // arguments.
                                return new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Gage, gageId, gageId);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Write(e.Message);
                            
                        }
                    }

                    // For example, with toolId 12 and both location ids 5, no database query is
                    // made and the result is a Tool link with ids 12 and 5.
                    return new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, toolId, wcfToolId);
                }

                // Reached only when the row has no tool id.
                var locationId = ExtractValue(mDataRow, ReportHeadersEnum.LocationId);
                if (locationId != -1)
                {
                    return new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, locationId);
                }
            }
            // Also reached when the provider was built from a list, since mDataRow is then null.
            return null;
        }

        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            var result = new List<HotLinkOption>();
            // JumpLink options are added only when exactly one row is given. With several rows,
            // each row contributes only the grouped menu options.
            bool isSingleRecord = mDataRows.Count == 1;


            foreach (var row in mDataRows)
            {
                EventLogIds eventLogIds = null;

                // A non-null EventLogIds value is parsed into the event's id items, which add
                // further crib, location and personnel links below.
                var logItemIds = ExtractValue<string>(row, ReportHeadersEnum.EventLogIds, null);

                if (logItemIds != null)
                {
                    // Items entries are nullable ints keyed by EventLogIdColumns, hence the "??
                    // -1" wherever they are read below.
                    eventLogIds = new EventLogIds(logItemIds, null, DateTime.UtcNow);
                }

                var wcftoolId = ExtractValue(row, ReportHeadersEnum.ToolHomeLocationID);
                var gageId = ExtractValue(row, ReportHeadersEnum.ToolDeviceID, -1);
                
                //Multiple values are sometimes returned in the EventLog Item Ids. In this case more options are added to the HotLinkOption list.
                //-1 is a default value.  Null values may exist in the database where no value is present.

                var toolId = ExtractValue(row, ReportHeadersEnum.ToolID);
                if (toolId != -1)
                {
                    if (isSingleRecord)
                    {
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                    }

                    // A Related tool link is offered only when the row has no check-in/out log id.
                    if (ExtractValue(row, ReportHeadersEnum.CheckInOutLogId) == -1)
                    {
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Related, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                    }
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Current, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Scheduled, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Preview, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Statistics, HotLinkObjectTypes.Tool, toolId, wcftoolId));
                }
                // The crib ids are the row's ToolKeyId, plus the event's "is" and "was" data ids
                // when the event concerns tools. For example, ToolKeyId 7 with ids 7 and 9 gives
                // crib links for 7 and 9 once each, after -1 is dropped and repeats are removed.
                var toolIds = new List<int>{ ExtractValue(row, ReportHeadersEnum.ToolKeyId) };
                if (eventLogIds != null)
                {
                    if (eventLogIds.Items[EventLogIds.EventLogIdColumns.DataType] == (int)EventLogDataTypes.Tools)
                    {
                        toolIds.Add(eventLogIds.Items[EventLogIds.EventLogIdColumns.DataIdIs] ?? -1);
                        toolIds.Add(eventLogIds.Items[EventLogIds.EventLogIdColumns.DataIdWas] ?? -1);
                    }
                }

                foreach (var id in toolIds.Where(id => id != -1).Distinct())
                {
                    if (isSingleRecord)
                    {
                        // Crib links always pass the root location id as their location.
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.ToolCrib, id, EventLog.ROOT_LOCATION_ID));
                    }
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Past, HotLinkObjectTypes.ToolCrib, id, EventLog.ROOT_LOCATION_ID));
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Related, HotLinkObjectTypes.ToolCrib, id, EventLog.ROOT_LOCATION_ID));
                }

                // The location ids are built the same way: the row's LocationId, plus the event's
                // "is" and "was" data ids when the event concerns locations.
                var locationIds = new List<int> { ExtractValue(row, ReportHeadersEnum.LocationId) };
                if (eventLogIds != null)
                {
                    if (eventLogIds.Items[EventLogIds.EventLogIdColumns.DataType] == (int)EventLogDataTypes.Locations)
                    {
                        locationIds.Add(eventLogIds.Items[EventLogIds.EventLogIdColumns.DataIdIs] ?? -1);
                        locationIds.Add(eventLogIds.Items[EventLogIds.EventLogIdColumns.DataIdWas] ?? -1);
                    }
                }

                foreach (var id in locationIds.Where(id => id != -1).Distinct())
                {
                    if (isSingleRecord)
                    {
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, id));
                    }
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Current, HotLinkObjectTypes.Location, id));
                    result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Scheduled, HotLinkObjectTypes.Location, id));
                }

                if (isSingleRecord)
                {
                    // Info location links come from several columns, the tool's home and device
                    // locations among them; only ids above zero are kept, without repeats.
                    result.AddRange(new List<int> { wcftoolId, eventLogIds?.Items[EventLogIds.EventLogIdColumns.LocationDestID] ?? -1, eventLogIds?.Items[EventLogIds.EventLogIdColumns.LocationSourceID] ?? -1, gageId, ExtractValue(row, ReportHeadersEnum.LocationId, -1) }
                    .Where(id => id > 0)
                    .Distinct()
                    .Select(id => new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, id, id)));
                }

                // With event log ids, the Related location link needs ActionID equal to
                // LocationEventType and a destination other than -1. Without them, the
                // NewLocationId column is used instead.
                if (eventLogIds != null)
                {
                    var eventType = eventLogIds.Items[EventLogIds.EventLogIdColumns.ActionID] ?? -1;
                    var locationId = eventLogIds.Items[EventLogIds.EventLogIdColumns.LocationDestID] ?? -1;
                    if (eventType == LocationEventType && locationId != -1)
                    {
                        result.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.Related, locationId, locationId));
                    }
                }
                else
                {
                     var newLocationId = ExtractValue(row, ReportHeadersEnum.NewLocationId, -1);
                     // This branch requires an id above zero, while the event branch only excludes
                     // -1.
                     if (newLocationId > 0)
                     {
                        result.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.Related, newLocationId, newLocationId));
                     }

                }

                if (isSingleRecord)
                {
                    // Employee jump links come from the row's EmployeeID and the event's affected
                    // employee and acting employee. Only ids above zero are kept, and each id
                    // appears once.
                    result.AddRange(new List<int> { ExtractValue(row, ReportHeadersEnum.EmployeeID, -1), eventLogIds?.Items[EventLogIds.EventLogIdColumns.AffectedEmployeeID] ?? -1, eventLogIds?.Items[EventLogIds.EventLogIdColumns.EmployeeID] ?? -1 }
                    .Where(id => id > 0)
                    .Distinct()
                    .Select(id => new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Employee, id)));
                }

                // Personnel links follow the same rule: the event type is checked when event log
                // ids exist, otherwise the EmployeeID column is used.
                if (eventLogIds != null)
                {
                    var eventType = eventLogIds.Items[EventLogIds.EventLogIdColumns.ActionID] ?? -1;
                    var personnelId = eventLogIds.Items[EventLogIds.EventLogIdColumns.EmployeeID] ?? -1;
                    if (eventType == PersonnelEventType && personnelId != -1)
                    {
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Related, HotLinkObjectTypes.Employee, personnelId));
                    }
                }
                else
                {
                    var personnelId = ExtractValue(row, ReportHeadersEnum.EmployeeID, -1);
                    if (personnelId > 0)
                    {
                        // When there are no event log ids, the row's employee gets a Past link in
                        // addition to the Related one.
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Related, HotLinkObjectTypes.Employee, personnelId));
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.Past, HotLinkObjectTypes.Employee, personnelId));
                    }

                }

                if (isSingleRecord && eventLogIds != null)
                {
                    // The event log jump link is added only when the parsed ids include an ID
                    // entry.
                    var eventLogId = eventLogIds.Items[EventLogIds.EventLogIdColumns.ID];
                    if (eventLogId.HasValue)
                    {
                        result.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.EventLog, eventLogId.Value));
                    }
                }


                var currentToolStatusLogId = ExtractValue(row, ReportHeadersEnum.ToolStatusId);

                if (currentToolStatusLogId != -1)
                {
                    // toolId is passed as read, so it is -1 when the row has a status id but no
                    // ToolID column or value.
                    result.Add(new ClearToolStatusHotLinkOption(toolId, wcftoolId, currentToolStatusLogId));
                }
            }
            // Options from all rows share one list, so two rows for the same tool each add that
            // tool's Current link before ReturnDistinct is applied.
            return result.ReturnDistinct();
        }
    }
}
