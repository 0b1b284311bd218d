/*
 * Ways to schedule reports: chosen weekdays, a day of the month, or the month's last day.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
  [TypeConverter(typeof(ScheduledReportDateTypesLocalizedEnumConverter))]
  public enum ScheduledReportDateTypes
  {
    WeekDays,
    DayOfMonth,
    LastDayOfMonth,
  }
}
