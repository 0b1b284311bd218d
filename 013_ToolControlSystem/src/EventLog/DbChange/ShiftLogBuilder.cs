/*
 * Builds WcfEventLog entries for shift changes from a WcfShift, filed under
 * EventLog.ROOT_LOCATION_ID with DataType Shifts. A null eventTime becomes the current UTC time.
 * TimeChanged formats the old and new day and time ranges through the private TimeToString helper,
 * which relies on DayTimeFormatting for the day and clock text.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ShiftLogBuilder
    {
        #region Static Public methods
        /// <summary>
        /// Produces "&lt;day&gt; &lt;start&gt; - &lt;end&gt;" from DayTimeFormatting's day-code and
        /// time strings. It does not check that the end follows the start.
        /// </summary>
        private static string TimeToString(int dayCode, int startTime, int endTime)
        {
            return String.Format("{0} {1} - {2}", DayTimeFormatting.DayCodeToString(dayCode),
                DayTimeFormatting.TimeToString(startTime), DayTimeFormatting.TimeToString(endTime));
        }

        /// <summary>
        /// The shift must be non-null, since its Id and Name are read directly.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, WcfShift shift)
        {
            return new WcfEventLog
            {
                Action = LogActions.ShiftAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Shifts,
                DataIDIs = shift.Id,
                Data = shift.Name
            };
        }

        /// <summary>
        /// The shift's ID goes in DataIDWas, not in DataIDIs as in Added and TimeChanged, so a
        /// search by DataIDIs will not find deletions.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, WcfShift shift)
        {
            return new WcfEventLog
            {
                Action = LogActions.ShiftDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Shifts,
                DataIDWas = shift.Id,
                Data = shift.Name
            };
        }

        /// <summary>
        /// The old day and times come from separate arguments, while the new ones are read from
        /// shiftIs. The caller must therefore pass the shift as it is after the change. The shift's
        /// name serves as the label.
        /// </summary>
        public static WcfEventLog TimeChanged(DateTime? eventTime, int employeeId, WcfShift shiftIs, int dayCodeWas, int startTimeWas, int endTimeWas)
        {
            return new WcfEventLog
            {
                Action = LogActions.ShiftTimeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Shifts,
                DataIDIs = shiftIs.Id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(shiftIs.Name,
                    TimeToString(dayCodeWas, startTimeWas, endTimeWas),
                    TimeToString(shiftIs.DayCode, shiftIs.StartTime, shiftIs.EndTime))
            };
        }

        #endregion
    }
}
