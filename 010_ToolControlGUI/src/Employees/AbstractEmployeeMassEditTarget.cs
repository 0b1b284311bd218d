/*
 * Base for employee mass edit targets: keeps the employee's id and home location, while subclasses
 * supply the update to send.
 */
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// Abstract employee edit target
  /// </summary>
  public abstract class AbstractEmployeeMassEditTarget : BaseObjectTarget
  {
    public AbstractEmployeeMassEditTarget(WcfEmployee employee) : base(employee.Id, employee.HomeLocationId)
    { }

    public abstract WcfEmployeeUpdate GetEmployeeUpdate();
  }
}
