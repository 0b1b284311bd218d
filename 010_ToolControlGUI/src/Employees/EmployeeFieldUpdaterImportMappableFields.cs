/*
 * Names the employee fields that a spreadsheet import column can be mapped onto.
 */
namespace ToolControlGUI.Employees
{
    public enum EmployeeFieldUpdaterImportMappableFields
    {
        EmployeeId, LastName, FirstName, MiddleInitial, Title, CustomerId, UserName, Email, Badge
    }
}
