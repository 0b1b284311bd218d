/*
 * Sends a list of field-update targets as one employee mass update, confirmed under the Update
 * label, using the base class's item conversion and send.
 */
using System.Collections.Generic;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  public class MassEmployeeFieldUpdaterVM : AbstractMassEmployeeEditVM<BaseMassEditRequest<EmployeeFieldMassEditTarget>>
  {
    public MassEmployeeFieldUpdaterVM(List<EmployeeFieldMassEditTarget> updateTargets, IDisplayManagerInfo info) 
      : base(new BaseMassEditRequest<EmployeeFieldMassEditTarget>(updateTargets), info)
    { }

    protected override string UpdateTypeLabel { get; } = GUIStrings.Update;
  }
}
