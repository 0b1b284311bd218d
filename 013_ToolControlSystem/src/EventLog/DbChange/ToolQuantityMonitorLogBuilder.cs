/*
 * Builds event-log entries that record a change to one of a master tool's quantity-monitor
 * settings: minimum, maximum, reorder point or reorder quantity. Each public method only picks the
 * LogActions value and hands every argument to ValueChanged. ValueChanged fills a WcfEventLog
 * typed MasterTools, with the tool id as DataIDIs and the old and new values formatted by
 * EventLog.FormatDataFieldForChange. The entry is built and returned here, not stored.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ToolQuantityMonitorLogBuilder
    {
        /// <summary>
        /// A null eventTime becomes the current UTC time. A null old or new value is written as
        /// EventLog.EMPTY_SYMBOL, so clearing a minimum of 5 yields the pair "5" and EMPTY_SYMBOL.
        /// Decimals are formatted with ToString under the current culture.
        /// </summary>
        private static WcfEventLog ValueChanged(LogActions action, DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? valueWas, decimal? valueIs)
        {
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentSourceId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(valueWas?.ToString() ?? EventLog.EMPTY_SYMBOL, valueIs?.ToString() ?? EventLog.EMPTY_SYMBOL)
            };
        }

        /// <summary>
        /// The four public builders share one signature and differ only in the action. masterToolId
        /// goes to DataIDIs, locationId to LocationSourceID and parentSourceId to ParentSourceID.
        /// </summary>
        public static WcfEventLog MinimumChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? minimumWas, decimal? minimumIs)
        {
            return ValueChanged(LogActions.QuantityMonitorMinimumChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, minimumWas, minimumIs);
        }

        public static WcfEventLog MaximumChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? maximumWas, decimal? maximumIs)
        {
            return ValueChanged(LogActions.QuantityMonitorMaximumChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, maximumWas, maximumIs);
        }

        public static WcfEventLog ReorderPointChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? reorderPointWas, decimal? reorderPointIs)
        {
            return ValueChanged(LogActions.QuantityMonitorReorderPointChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, reorderPointWas, reorderPointIs);
        }

        public static WcfEventLog ReorderQuantityChanged(DateTime? eventTime, int employeeId, int masterToolId, int locationId, int parentSourceId, decimal? reorderQuantityWas, decimal? reorderQuantityIs)
        {
            return ValueChanged(LogActions.QuantityMonitorReorderQuantityChanged, eventTime, employeeId, masterToolId, locationId, parentSourceId, reorderQuantityWas, reorderQuantityIs);
        }
    }
}
