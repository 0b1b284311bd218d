/*
 * Comparison operators for reports, numbered 0 to 4 in ascending order.
 */
namespace ToolControlSystem.Enums
{
  public enum ReportComparatorOptions
  {
    LessThan = 0,
    LessThanOrEqual = 1,
    Equal = 2,
    GreaterThanOrEqual = 3,
    GreaterThan = 4,
  }
}
