/*
 * Imports a list of work orders into the work order whitelist from a single mapped column.
 * ExecuteImport reads that column from every row from startingRow on, and a row that fails
 * GetRequiredStringField ends the import with its row number. The whole list is then validated
 * with WcfWhiteListUpdateValidator and sent as one WcfWorkOrderWhiteListUpdate through
 * WorkOrderWhiteListGuiUpdater.
 */
using Common;

using Database;
using Database.Getters;
using GuiShared;
using GuiShared.GuiUpdaters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkOrderWhiteListImporter : AbstractImporter
    {
        /// <summary>
        /// The only mappable field; its id is offered in PreLaunchProcessingAndProvideFields and
        /// looked up again in ExecuteImport.
        /// </summary>
        private const int WORK_ORDER_FIELD_ID = 0;

        #region ABSTRACT
        /// <summary>
        /// When showOverwriteWarning is set, the importer gets the overwrite warning followed by a
        /// continue prompt; otherwise WarningMessageLines is left untouched.
        /// </summary>
        public WorkOrderWhiteListImporter(IDisplayManagerInfo info, bool showOverwriteWarning) : base(info)
        {
            if (showOverwriteWarning)
            {
                WarningMessageLines = new List<string>()
                {
                    LocalizedText.GUIStrings.WhiteListImportOverwriteWarning,
                    LocalizedText.GUIStrings.ContinueAnywayPrompt
                };
            }
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions>() { Permissions.WorkOrderWhiteListUpdate };
        }

        protected override int? GetPermissionLocationId()
        {
            return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>() { new NameId(WORK_ORDER_FIELD_ID, LocalizedText.GUIStrings.WorkOrder) };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.Import_tWorkOrderWhiteList_SelectHeaderRowCommand;
        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.Import_tWorkOrderWhiteList_UpdateHeaderChoicesCommand;
        public override ConditionLocations ImportExecuteLocation => ConditionLocations.Import_tWorkOrderWhiteList_ExecuteCommand;

        public override string DisplayName => LocalizedText.GUIStrings.WorkOrderWhiteList;

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            List<DataRow> rows = new List<DataRow>();
            for (int i = startingRow; i < table.Rows.Count; i++)
            {
                rows.Add(table.Rows[i]);
            }

            int workOrderIndex = FindMappedColumn(WORK_ORDER_FIELD_ID, mappedColumns);

            // The array has one slot per data row and count advances only on success, so every
            // slot is filled whenever the loop finishes without throwing.
            var workOrders = new string[rows.Count];
            int count = 0;
            foreach (DataRow row in rows)
            {
                try
                {
                    workOrders[count++] = GetRequiredStringField(row, workOrderIndex, FieldTypes.LocationName, ConditionLocations.Import_tWorkOrderWhiteList_AddItemCommand);
                }
                catch (ToolControlException e)
                {
                    // Adds the one-based table row to the message and rethrows, so no whitelist
                    // change is sent when any row fails.
                    e.Condition.Details += $"({LocalizedText.GUIStrings.Row}: {table.Rows.IndexOf(row) + 1})";
                    throw;
                }
            }

            var whitelistUpdateInfo = new WcfWorkOrderWhiteListUpdate()
            {
                WhiteList = workOrders,
            };

            //validate before adding
            var errors = Database.Validators.WcfWhiteListUpdateValidator.Validate(whitelistUpdateInfo);

            // Any validation error rejects the whole list before anything is sent to the service.
            if (errors.Count > 0)
                throw new ToolControlValidationException(ImportExecuteLocation, errors);

            // The list is sent once, only after every row was read and the whole list passed
            // validation.
            new WorkOrderWhiteListGuiUpdater(whitelistUpdateInfo).SendUpdateToService(mInfo);
        }
        #endregion
    }
}
