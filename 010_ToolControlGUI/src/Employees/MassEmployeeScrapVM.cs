/*
 * Deactivates each targeted employee through the employee mass edit flow, turning every target
 * into either a prohibited item or an update with Deactivated set.
 */
using Database.Getters;
using Database.Validators;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// Mass scrap/unscrap employee view model
  /// </summary>
  public class MassEmployeeScrapVM : AbstractMassEmployeeEditVM<HotLinkEditInfo>
  {
    public MassEmployeeScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info) : base(editRequest, info) { }

    protected override string UpdateTypeLabel { get; } = GUIStrings.Deactivate;

    protected override List<IMassEditItem> MassEditItemsGetter(System.Data.Common.DbConnection dbConnection)
    {
      IMassEditItem ConvertScrapTargetToEmployeeUpdateEditItem(BaseObjectTarget target)
      {
        // The employee is read fresh from the database for each target, using the connection
        // passed in.
        var empGetter = new WcfEmployeeGetter(dbConnection);
        var employee = empGetter.GetByPrimaryKey(target.Id);
        var validationErrors = new List<ValidationError>();
        // Employees already deactivated are refused before validation runs.
        if (employee.Deactivated)
        {
          return new MassEditItem<WcfEmployeeUpdate>(ChangeProhibitedReasons.AlreadyScrapped);
        }
        // The stored record is validated before Deactivated is set, so an employee that is already
        // invalid cannot be deactivated here.
        validationErrors = WcfEmployeeValidator.Validate(employee, dbConnection, false);
        if (validationErrors.Any())
        {
          return new MassEditItem<WcfEmployeeUpdate>(ChangeProhibitedReasons.ItemInvalid);
        }

        employee.Deactivated = true;
        // Unlike the base conversion, this item uses the employee's own home location.
        return new MassEditItem<WcfEmployeeUpdate>(employee.HomeLocationId, new WcfEmployeeUpdate { Employee = employee });
      }

      return mEditRequest.EditTargets.Select(et => ConvertScrapTargetToEmployeeUpdateEditItem(et)).ToList();
    }
  }
}
