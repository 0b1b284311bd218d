/*
 * Imports employees from a spreadsheet table. It offers eight employee fields for column mapping,
 * then turns each data row from startingRow onward into an employee update. Every update is tied
 * to the home location given to the constructor, and the list goes to MassEmployeeUpdaterVM to
 * launch and execute. Permission checks use that same location and add AddEmployees to the base
 * requirements. A field error on any row stops the whole import before anything is handed on.
 */
using Database;
using Database.Getters;
using Database.Update;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeImporter : AbstractImporter
    {
        /// <summary>
        /// The integer values of these members are the ids offered for mapping and looked up in
        /// mappedColumns, so both sides must come from this enum.
        /// </summary>
        private enum EmployeeImportMappableFields { LastName, FirstName, MInitial, Title, CustomerId, UserName, Email, Badge };
        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.AdminClient_MassEmployeeUpdaterVM_AddEmployeeSpreadsheetHeaderRow;
        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.AdminClient_MassEmployeeUpdaterVM_HeaderChoicesChange;
        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.AdminClient_EmployeeImporter_ExecuteImport;
        public override string DisplayName { get; } = GUIStrings.Employee;

        private readonly int mHomeLocationId;

        public EmployeeImporter(IDisplayManagerInfo info, int homeLocationId) : base(info)
        {
            mHomeLocationId = homeLocationId;
        }

        protected override int? GetPermissionLocationId()
        {
            return mHomeLocationId;
        }
        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>() { Permissions.AddEmployees };
        }
        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>()
        {
            new NameId((int) EmployeeImportMappableFields.LastName, GUIStrings.LastName),
            new NameId((int) EmployeeImportMappableFields.FirstName, GUIStrings.FirstName),
            new NameId((int) EmployeeImportMappableFields.MInitial, GUIStrings.MInitial),
            new NameId((int) EmployeeImportMappableFields.Title, GUIStrings.Title),
            new NameId((int) EmployeeImportMappableFields.CustomerId, GUIStrings.CustomerId) ,
            new NameId((int) EmployeeImportMappableFields.UserName, GUIStrings.UserName),
            new NameId((int) EmployeeImportMappableFields.Email, GUIStrings.Email),
            new NameId((int) EmployeeImportMappableFields.Badge, GUIStrings.Badge)
        };
        }
        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            var dataRows = new List<DataRow>();
            // Rows before startingRow, such as a header row, are skipped. With startingRow 1 and
            // five rows, rows 1 to 4 are imported.
            for (var i = startingRow; i < table.Rows.Count; i++)
            {
                dataRows.Add(table.Rows[i]);
            }

            var updateList = new List<WcfEmployeeUpdate>();

            foreach (var row in dataRows)
            {
                try
                {
                    updateList.Add(new WcfEmployeeUpdate
                    {
                        Employee = new WcfEmployee()
                        {
                            HomeLocationId = mHomeLocationId,
                            Badge = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Badge),
                            CustomerId = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.CustomerId),
                            Email = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Email),
                            FirstName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.FirstName),
                            LastName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.LastName),
                            MiddleInitial = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.MInitial),
                            Title = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.Title),
                            UserName = GetOptionalStringField(row, mappedColumns, EmployeeImportMappableFields.UserName)
                        }
                    });
                }
                catch (ToolControlException e)
                {
                    // IndexOf is zero-based, so the row at index 3 is reported as row 4. The
                    // rethrow ends the import, so no employee from the table reaches the updater.
                    e.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
            }

            // This GUI-type check runs only after every row has been parsed, so row errors are
            // reported ahead of it.
            if (!mInfo.GuiType.SupportsEmployeeSpreadsheetImport())
                throw new ToolControlException(
                    new ConditionInfo(ConditionCodes.MassEmployeeUpdaterVM_NoProcessForGuiType_EmployeeImport,
                        ConditionLocations.AdminClient_MassEmployeeUpdaterVM_ImportSpreadsheet,
                        mInfo.GuiType.ToString()));

            // The collected updates go to MassEmployeeUpdaterVM, which is launched and then
            // executed, in that order.
            var optionsForm = new MassEmployeeUpdaterVM(updateList, mInfo);
            optionsForm.Launch();

            optionsForm.Execute();
        }

        /// <summary>
        /// A typed wrapper that casts the field to the int id carried in mappedColumns and defers
        /// to the base lookup.
        /// </summary>
        private string GetOptionalStringField(DataRow row, NameId[] mappedColumns, EmployeeImportMappableFields field, string defaultValue = null)
        {
            return base.GetOptionalStringField(row, mappedColumns, (int)field, defaultValue);
        }
    }
}
