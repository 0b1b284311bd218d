/*
 * Direction for report nodes, with Up as 0 and Down as 1.
 */
namespace ToolControlSystem.Enums
{
  public enum ReportNodeDirection
  {
    Up = 0,
    Down = 1,
  }
}
