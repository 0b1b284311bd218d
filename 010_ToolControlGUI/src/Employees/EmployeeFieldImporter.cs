/*
 * Reads a mapped table of employee field values, compares each row with the stored employee, and
 * hands the changed employees to a mass field updater. Rows run from the starting row to the end
 * over one open database connection. Each row is matched by employee ID, its mapped string fields
 * are diffed, and the merged employee is validated before its target is kept. Any error stops the
 * whole import with the row number added, so nothing is sent unless every row passes. The updater
 * is launched and executed only after the connection closes.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using Database;
using ToolControlSystem;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.BaseObjectTarget;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// Needs edit, add and import permissions at the root location; the employee ID column is the
  /// key, and the other eight fields are optional.
  /// </summary>
  internal class EmployeeFieldImporter : AbstractImporter
  {
    public EmployeeFieldImporter(IDisplayManagerInfo info)
      : base(info)
    {
      DisplayName = GUIStrings.EmployeeFieldUpdater;
      WarningMessageLines = new List<string> { GUIStrings.EmployeeFieldUpdateImporterWarning, GUIStrings.ImportUpdaterWarning };
      WarningContinueLines = new List<string> { GUIStrings.EmployeeFieldUpdater };
    }

    public override string DisplayName { get; }
    protected override List<Permissions> GetImporterSpecificRequiredPermissions() => new List<Permissions> { Permissions.EditEmployees, Permissions.AddEmployees, Permissions.ImportData };
    protected override int? GetPermissionLocationId() => EventLog.ROOT_LOCATION_ID;

    protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
    {
      return new List<NameId>
      {
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.EmployeeId, GUIStrings.EmployeeId),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.LastName, GUIStrings.LastName),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.FirstName, GUIStrings.FirstName),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.MiddleInitial, GUIStrings.MInitial),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.Title, GUIStrings.Title),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.CustomerId, GUIStrings.CustomerId),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.UserName, GUIStrings.UserName),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.Email, GUIStrings.Email),
        new NameId((int)EmployeeFieldUpdaterImportMappableFields.Badge, GUIStrings.Badge),
      };
    }

    public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.EmployeeFieldUpdaterSelectHeaderRow;
    public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.EmployeeFieldUpdaterHeaderChoiceChange;
    public override ConditionLocations ImportExecuteLocation => ConditionLocations.EmployeeFieldUpdaterImportExecute;

    protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
    {
      // Keyed by field; the value is the chosen column index, which ProcessField treats as
      // unmapped when negative.
      var mapDictionary = Fields.ToDictionary(field => (EmployeeFieldUpdaterImportMappableFields)field.Id, field => FindMappedColumn(field.Id, mappedColumns));
      // An ID-only mapping would change nothing, so at least one other field must have a column
      // value above zero.
      if (!mapDictionary.Any(cId => cId.Key != EmployeeFieldUpdaterImportMappableFields.EmployeeId && cId.Value > 0))
      {
        throw new ToolControlException(new ConditionInfo(ConditionCodes.SourceFileFormatError, ImportExecuteLocation, "Import/Update must include at least one employee field column"));
      }

      // Rows before startingRow are skipped; a startingRow at or past the row count leaves the
      // list empty, and nothing is updated.
      var rows = new List<DataRow>();
      for (var idx = startingRow; idx < table.Rows.Count; idx++)
      {
        rows.Add(table.Rows[idx]);
      }

      var updates = new List<EmployeeFieldMassEditTarget>();
      using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
      {
        dbConnection.Open();
        var employeeGetter = new WcfEmployeeGetter(dbConnection);

        foreach (var r in rows)
        {
          try
          {
            // The ID is required; a failure here reaches the catch below and ends the import.
            var employeeId = GetRequiredIntField(r, mapDictionary[EmployeeFieldUpdaterImportMappableFields.EmployeeId], FieldTypes.ImportEmployeeId, ImportExecuteLocation, "Employee ID is a required field.");
            var existingEmployee = employeeGetter.GetByPrimaryKey(employeeId);
            if (existingEmployee == null)
            {
              throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>
              {
                new ValidationError(employeeId, ValidationErrorTypes.NoEmployeeFound, FieldTypes.EmployeeId, employeeId.ToString(), $"EmployeeId {employeeId} not found"),
              });
            }

            // The stored employee is not copied here; it only supplies the previous values, and
            // GetEmployeeUpdate later works on a clone.
            var update = existingEmployee;
            var currentUpdate = new EmployeeFieldMassEditTarget(update);
            var isChanged = false;

            // Records an update for one field when its column is mapped and the cell differs from
            // the stored value; it captures r, currentUpdate and isChanged.
            void ProcessField(int columnIdx, string previousValue, System.Action<FieldUpdate<string>> updateAdder)
            {
              if (columnIdx >= 0)
              {
                var importedValue = GetOptionalStringField(r, columnIdx);
                // Blank against blank counts as no change, so a stored null with an empty cell is
                // skipped, while a blank imported value over a stored "Smith" records that blank
                // value.
                if (!string.IsNullOrWhiteSpace(importedValue) || !string.IsNullOrWhiteSpace(previousValue))
                {
                  // The comparison is ordinal and case sensitive, so "smith" over "Smith" counts
                  // as a change.
                  if (importedValue != previousValue)
                  {
                    updateAdder(new FieldUpdate<string>(importedValue));
                    isChanged = true;
                  }
                }
              }
            }

            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.LastName], update.LastName, x => currentUpdate.LastNameUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.FirstName], update.FirstName, x => currentUpdate.FirstNameUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.MiddleInitial], update.MiddleInitial, x => currentUpdate.MiddleInitialUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.Title], update.Title, x => currentUpdate.TitleUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.CustomerId], update.CustomerId, x => currentUpdate.CustomerIdUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.UserName], update.UserName, x => currentUpdate.UserNameUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.Email], update.Email, x => currentUpdate.EmailUpdate = x);
            ProcessField(mapDictionary[EmployeeFieldUpdaterImportMappableFields.Badge], update.Badge, x => currentUpdate.BadgeUpdate = x);

            // Rows with no differences are neither validated nor sent.
            if (!isChanged)
            {
              continue;
            }

            // Validation runs on the merged employee (the clone with the imported values applied)
            // against the database.
            var validationErrors = WcfEmployeeValidator.Validate(currentUpdate.GetEmployeeUpdate().Employee, dbConnection, false);
            if (validationErrors.Count > 0)
            {
              throw new ToolControlValidationException(ImportExecuteLocation, validationErrors);
            }

            updates.Add(currentUpdate);
          }
          catch (ToolControlException tce)
          {
            // Appends the 1-based table row to the error, so the row at index 3 reports Row: 4,
            // then rethrows; no updates are sent for any row.
            tce.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(r) + 1})";
            throw;
          }
        }
      }

      // The updater receives only changed, validated targets, and Launch runs before Execute.
      var updaterVm = new MassEmployeeFieldUpdaterVM(updates, mInfo);
      updaterVm.Launch();
      updaterVm.Execute();
    }
  }
}
