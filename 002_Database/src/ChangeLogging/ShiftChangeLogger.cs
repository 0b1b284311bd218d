/*
 * Turns a shift save into event-log entries. A new shift gets an added entry and a flagged
 * existing shift gets a deleted entry. A time-changed entry is added when the day code, start time
 * or end time differs.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ShiftChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfShift update, WcfShift old, LogInfo info)
        {
            var enents = new List<WcfEventLog>();

            // Because the Delete check is an else-if, a null old takes the add path even when
            // Delete is set.
            if (old == null)
            {
                enents.Add(ShiftLogBuilder.Added(info.LogTime, info.EmployeeId, update));
                // After the addition is logged, old becomes a blank shift with the same id. A new
                // shift whose day or times differ from those defaults therefore also logs a time
                // change against blank values.
                old = new WcfShift() { Id = update.Id };
            }
            else if (update.Delete == true)
            {
                enents.Add(ShiftLogBuilder.Deleted(info.LogTime, info.EmployeeId, update));
                return enents;
            }

            if (update.DayCode != old.DayCode || update.StartTime != old.StartTime || update.EndTime != old.EndTime)
            {
                enents.Add(ShiftLogBuilder.TimeChanged(info.LogTime, info.EmployeeId, update, old.DayCode, old.StartTime, old.EndTime));
            }

            return enents;
        }
    }
}
