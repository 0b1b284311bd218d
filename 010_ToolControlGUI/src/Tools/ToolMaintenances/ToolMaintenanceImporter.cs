/*
 * Updates the due dates and last-maintenance dates of existing tool maintenances of one
 * maintenance type from rows of an imported table. The importer offers three mappable fields, and
 * ExecuteImport reads the columns mapped to them. It checks every row against the maintenances
 * already stored for the type and stops at the first bad row. It then wraps each updated
 * maintenance in a mass edit target tied to the tool's permission-checked home location, and
 * launches and executes a mass tool change with those targets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting;
using ToolControlGUI.Shared.Importers;
using Common;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolMaintenances
{
   class ToolMaintenanceImporter : AbstractImporter
   {
      /// <summary>
      /// Fixes which maintenance type every imported row updates; it also appears in DisplayName
      /// and in not-found messages.
      /// </summary>
      private readonly WcfMaintenanceType mMaintType;

      /// <summary>
      /// The columns this importer can map; the values are the ids of the offered header choices.
      /// </summary>
      private enum ToolMaintenanceImportMappableFields { HeaderChoice_ToolID, HeaderChoice_DueDate, HeaderChoice_MaintenanceLastDate }

      public ToolMaintenanceImporter(IDisplayManagerInfo info, WcfMaintenanceType maintType) : base(info)
      {
         mMaintType = maintType;
         DisplayName = $"{GUIStrings.ToolMaintenance} ({mMaintType.DisplayName})";
      }

      protected override List<Permissions> GetImporterSpecificRequiredPermissions()
      {
         return new List<Permissions> { Permissions.ImportToolData_ToolMaintenanceUpdate_14 };
      }

      protected override int? GetPermissionLocationId()
      {
         return null;
      }

      protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
      {
         // The field ids are the enum values cast to int, 0 to 2, and ExecuteImport finds its
         // columns by those same ids, so the enum and this list must stay in step.
         return new List<NameId> {
                    new NameId( (int)ToolMaintenanceImportMappableFields.HeaderChoice_ToolID, GUIStrings.ToolID),
                    new NameId( (int)ToolMaintenanceImportMappableFields.HeaderChoice_DueDate, GUIStrings.DueDate),
                    new NameId((int)ToolMaintenanceImportMappableFields.HeaderChoice_MaintenanceLastDate, GUIStrings.MaintenanceLastDate)
                };
      }

      public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ToolMaintenanceImporterSelectHeaderRowCommandException;

      public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ToolMaintenanceImporterHeaderChoiceChangeCommandException;

      public override ConditionLocations ImportExecuteLocation => ConditionLocations.ToolMaintenanceImporterImportExecuteException;

      public override string DisplayName { get; }

      #region ImportUpdate

      protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
      {
         // An unmapped field is tested below as a negative column index. Only the two date columns
         // are checked, so the tool id column goes straight to GetRequiredIntField.
         int toolIdColumn = FindMappedColumn((int)ToolMaintenanceImportMappableFields.HeaderChoice_ToolID, mappedColumns);
         int dueDateColumn = FindMappedColumn((int)ToolMaintenanceImportMappableFields.HeaderChoice_DueDate, mappedColumns);
         int maintDateColumn = FindMappedColumn((int)ToolMaintenanceImportMappableFields.HeaderChoice_MaintenanceLastDate, mappedColumns);

         // A row with only a tool id would change nothing, so at least one date column must be
         // mapped, checked before any database work.
         if (dueDateColumn < 0 && maintDateColumn < 0)
         {
            throw new ToolControlException(new ConditionInfo(ConditionCodes.NoMaintenanceDateImportColumn, ImportExecuteLocation, "Import/Update must include at least one maintenance date column"), null);
         }

         List<DataRow> dataRows = new List<DataRow>();
         // Rows before startingRow are left out.
         for (int rowIndex = startingRow; rowIndex < table.Rows.Count; rowIndex++)
         {
            dataRows.Add(table.Rows[rowIndex]);
         }
         
         List<WcfToolMaintenance> existingMaints;
         // All maintenances of this type are loaded once and the connection is closed before the
         // row loop, so the per-row lookups run in memory.
         using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            dbCon.Open();
            existingMaints = new WcfToolMaintenanceGetter(dbCon).FilterByMaintenanceType(mMaintType.Id);
         }

         List<WcfToolMaintenance> importedMaints = new List<WcfToolMaintenance>();

         foreach (DataRow dataRow in dataRows)
         {
            try
            {
               int toolId = GetRequiredIntField(dataRow, toolIdColumn, FieldTypes.ToolId, ImportExecuteLocation);

               // Rejects a second row for the same tool. For example, tool 7 in table rows 2 and 5
               // fails at row 5, and the whole import stops.
               if (importedMaints.Any(tm => tm.ToolId == toolId))
               {
                  throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>() { new ValidationError(toolId, ValidationErrorTypes.Unique, FieldTypes.ToolId, string.Empty, "Duplicate ToolID values are not allowed.") });
               }

               // Only existing maintenances can be updated; a tool with no maintenance of this
               // type fails the import instead of getting one created.
               var existingMaint = existingMaints.FirstOrDefault(tm => tm.ToolId == toolId);
               if (existingMaint == null)
               {
                  throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>() { new ValidationError(toolId, ValidationErrorTypes.Foreign, FieldTypes.None, string.Empty, $"ToolMaintenance of type {mMaintType.DisplayName} ({mMaintType.Id}) not found for ToolID {toolId}") });
               }

               if (dueDateColumn >= 0)
               {
                  var dueDate = GetOptionalDateTimeField(dataRow, dueDateColumn, FieldTypes._ToolMaintenanceDueDate, ImportExecuteLocation);
                  // Only mapped columns are written, so an unmapped date keeps its stored value. A
                  // null result clears the stored date, and .Date drops any time of day.
                  existingMaint.DueDate = dueDate?.Date;
               }
               if (maintDateColumn >= 0)
               {
                  var maintDate = GetOptionalDateTimeField(dataRow, maintDateColumn, FieldTypes._ToolMaintenanceLastDate, ImportExecuteLocation);
                  existingMaint.DateLastMaintenance = maintDate?.Date;
               }

               // The object from existingMaints is edited in place and collected; nothing is saved
               // until the mass edit runs.
               importedMaints.Add(existingMaint);
            }
            catch (ToolControlException ex)
            {
               // Appends the 1-based table row number to the details and rethrows, so the first
               // bad row aborts the import; table index 4 is reported as row 5.
               ex.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(dataRow) + 1})";
               throw;
            }
         }

         WcfToolGetter toolGetter;
         Importer.ToolChangeUpdater.PermissionChecker permissionChecker;
         List<ToolChangeUpdateMassEditTarget> existingToolUpdateTargets;
         // This second connection stays open only while targets are built. ToList forces the
         // lambda, and so GetToolHomeLocation, to run while it is open.
         using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            dbCon.Open();
            toolGetter = new WcfToolGetter(dbCon);
            permissionChecker = new Importer.ToolChangeUpdater.PermissionChecker(dbCon, this);
            existingToolUpdateTargets = importedMaints.Select(tm =>
            {
               // Each target carries exactly one maintenance update for its tool.
               var edit = new ToolMaintenanceMassEditUpdate(tm.ToolId) { MaintenanceUpdates = new WcfToolMaintenance[] { tm } };
               return new ToolChangeUpdateMassEditTarget(edit, GetToolHomeLocation(tm.ToolId));
            }).ToList();
         }

         // The last argument is the device location id when the info is a device info with a
         // location, and -1 otherwise.
         var massEditVM = new MassToolChangeUpdateVM(existingToolUpdateTargets, mInfo, GUIStrings.MaintenanceUpdate, (mInfo as IDeviceInfoBase)?.DeviceLocation?.Id ?? -1);
         massEditVM.Launch();
         massEditVM.Execute();

         // The local function uses toolGetter and permissionChecker, which are both assigned
         // before the Select that calls it runs.
         int GetToolHomeLocation(int toolId)
         {
            var tool = toolGetter.GetByPrimaryKey(toolId);
            if (tool == null)
            {
               throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>() { new ValidationError(toolId, ValidationErrorTypes.Foreign, FieldTypes.ToolId, toolId.ToString(), $"ToolID {toolId} not found") });
            }

            int locationId = tool.HomeLocationID;
            // The current employee is checked at the tool's home location before the tool becomes
            // a target. Any exception here is outside the row handler, so it carries no row
            // number.
            permissionChecker.CheckLocation(locationId, toolId, mInfo.CurrentEmployee.Id, ImportExecuteLocation);

            return locationId;
         }
      }
      #endregion
   }
}
