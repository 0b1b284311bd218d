using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// A mass edit target that already contains the update
  /// </summary>
  public class EmployeeUpdateMassEditTarget : AbstractEmployeeMassEditTarget
  {
    /// <summary>
    /// Requires update.Employee to be non-null; its Id and HomeLocationId become the target's
    /// identity.
    /// </summary>
    public EmployeeUpdateMassEditTarget(WcfEmployeeUpdate update) : base(update.Employee)
    {
      Update = update;
    }

    public WcfEmployeeUpdate Update { get; }

    /// <summary>
    /// Returns the same instance each time, so callers share and can change it.
    /// </summary>
    public override WcfEmployeeUpdate GetEmployeeUpdate()
    {
      return Update;
    }
  }
}
