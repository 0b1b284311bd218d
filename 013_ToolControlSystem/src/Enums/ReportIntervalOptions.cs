/*
 * Date range modes for reports, with fixed values from 0 to 4.
 */
namespace ToolControlSystem.Enums
{
  public enum ReportIntervalOptions
  {
    BetweenDates = 0,
    InTheLastXDays = 1,
    InTheNextXDays = 2,
    ByDate = 3,
    ByMonth = 4,
  }
}
