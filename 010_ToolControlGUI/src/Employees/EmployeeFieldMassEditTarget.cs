/*
 * Holds optional per-field string changes for one employee and merges them over the stored
 * employee on demand. A field whose update is null keeps its stored value; a non-null update
 * replaces it, even with a blank value. The stored employee is cloned before merging, so it keeps
 * the previous values and each call builds a fresh result.
 */
using Newtonsoft.Json;
using ToolControlSystem;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// A mass edit target that contains fields for an employee update
  /// </summary>
  public class EmployeeFieldMassEditTarget : AbstractEmployeeMassEditTarget
  {
    public EmployeeFieldMassEditTarget(WcfEmployee previousEmployee) : base(previousEmployee)
    {
      PreviousEmployee = previousEmployee;
    }

    public WcfEmployee PreviousEmployee { get; }

    /// <summary>
    /// Same id the base was given, read from the stored employee.
    /// </summary>
    public int EmployeeId => PreviousEmployee.Id;

    public override WcfEmployeeUpdate GetEmployeeUpdate()
    {
      var employee = PreviousEmployee.Clone();

      if (LastNameUpdate != null)
      {
        employee.LastName = LastNameUpdate.UpdateValue;
      }

      if (FirstNameUpdate != null)
      {
        employee.FirstName = FirstNameUpdate.UpdateValue;
      }

      if (MiddleInitialUpdate != null)
      {
        employee.MiddleInitial = MiddleInitialUpdate.UpdateValue;
      }

      if (TitleUpdate != null)
      {
        employee.Title = TitleUpdate.UpdateValue;
      }

      if (CustomerIdUpdate != null)
      {
        employee.CustomerId = CustomerIdUpdate.UpdateValue;
      }

      if (UserNameUpdate != null)
      {
        employee.UserName = UserNameUpdate.UpdateValue;
      }

      if (EmailUpdate != null)
      {
        employee.Email = EmailUpdate.UpdateValue;
      }

      if (BadgeUpdate != null)
      {
        employee.Badge = BadgeUpdate.UpdateValue;
      }


      // The update carries only the merged employee; no other update field is set here.
      return new WcfEmployeeUpdate() { Employee = employee };
    }


    /// <summary>
    /// Each property stays null until the importer finds a differing value for that field.
    /// </summary>
    public FieldUpdate<string> LastNameUpdate { get; set; }
    public FieldUpdate<string> FirstNameUpdate { get; set; }
    public FieldUpdate<string> MiddleInitialUpdate { get; set; }
    public FieldUpdate<string> TitleUpdate { get; set; }
    public FieldUpdate<string> CustomerIdUpdate { get; set; }
    public FieldUpdate<string> UserNameUpdate { get; set; }
    public FieldUpdate<string> EmailUpdate { get; set; }
    public FieldUpdate<string> BadgeUpdate { get; set; }
  }
}
