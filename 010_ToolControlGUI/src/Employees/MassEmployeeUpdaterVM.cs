using GuiShared.GuiUpdaters;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// This view model can mass edit/send an edit for employees that have changed fields
  /// </summary>
  internal class MassEmployeeUpdaterVM : AbstractMassEmployeeEditVM<BaseMassEditRequest<EmployeeUpdateMassEditTarget>>
  {
    /// <summary>
    /// Wraps updates already built elsewhere; each update's Employee must be non-null.
    /// </summary>
    public MassEmployeeUpdaterVM(List<WcfEmployeeUpdate> updates, IDisplayManagerInfo info) 
      : base(new BaseMassEditRequest<EmployeeUpdateMassEditTarget>(updates.Select(update => new EmployeeUpdateMassEditTarget(update)).ToList()), info)
    { }

    protected override string UpdateTypeLabel { get => GUIStrings.Update; }
  }
}
