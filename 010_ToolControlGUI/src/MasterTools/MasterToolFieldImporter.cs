/*
 * Imports a spreadsheet that changes the part number and description of existing master tools,
 * then hands the changes to the master tool field mass edit. The user maps columns to the three
 * field ids offered before launch. The import then reads each row from the chosen start, looks the
 * tool up, compares each mapped cell with the stored value and validates only changed values. Rows
 * with no change are dropped, and a failing row aborts the whole import before anything is
 * written, with its row number added to the error.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlSystem.BaseObjectTarget;

namespace ToolControlGUI.MasterTools
{
    internal class MasterToolFieldImporter : AbstractImporter
    {
        public MasterToolFieldImporter(IDisplayManagerInfo info)
            : base(info)
        {
            DisplayName = GUIStrings.MasterToolFieldUpdater;
            WarningMessageLines = new List<string> { GUIStrings.MasterToolFieldInstanceImporterWarning, GUIStrings.ImportUpdaterWarning };
            WarningContinueLines = new List<string> { GUIStrings.MasterToolFieldUpdater };
        }

        public override string DisplayName { get; }

        /// <summary>
        /// Only tool modify permission is added here, checked at the root location returned by
        /// GetPermissionLocationId.
        /// </summary>
        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions> { Permissions.ToolModify };
        }

        protected override int? GetPermissionLocationId()
        {
            return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId(0, GUIStrings.MasterToolId),
                new NameId(1, GUIStrings.PartNumber),
                new NameId(2, GUIStrings.Description)
            };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation
        {
            get { return ConditionLocations.MasterToolsFieldImporter_SelectHeaderRowCommand_ActionErr; }
        }
        public override ConditionLocations HeaderChoiceChangeCommandLocation
        {
            get { return ConditionLocations.MasterToolsFieldImporter_HeaderChoiceChangeCommand_ActionErr; }
        }
        public override ConditionLocations ImportExecuteLocation
        {
            get { return ConditionLocations.MasterToolsFieldImporter_ExecuteImport_ActionErr; }
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // The numbers match the ids given in PreLaunchProcessingAndProvideFields; a negative
            // index means that field was not mapped.
            int masterToolIdColumnIdx = FindMappedColumn(0, mappedColumns);
            int partNumberColumnIdx = FindMappedColumn(1, mappedColumns);
            int descriptionColumnIdx = FindMappedColumn(2, mappedColumns);

            // The id column alone is not enough: at least one of the two editable fields has to be
            // mapped, or there is nothing to update.
            if (partNumberColumnIdx < 0 && descriptionColumnIdx < 0)
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Error, ImportExecuteLocation,
                    "Import/Update must include at least one master tool field column"));

            List<DataRow> relevantRows = new List<DataRow>();
            for (int rowNum = startingRow; rowNum < table.Rows.Count; ++rowNum)
                relevantRows.Add(table.Rows[rowNum]);

            List<MasterToolFieldMassEditTarget> updateTargets = new List<MasterToolFieldMassEditTarget>();
            // One connection serves every row's lookup and validation, and it is closed before the
            // mass edit view model is created.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                WcfMasterToolGetter masterToolGetter = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);
                foreach (DataRow r in relevantRows)
                {
                    try
                    {
                        //Get the MasterTool ID first
                        int masterToolId = GetRequiredIntField(r, masterToolIdColumnIdx, FieldTypes.MasterToolId, ImportExecuteLocation);
                        // An id that parses but matches no tool becomes a NotFound validation
                        // error, which stops the import at this row.
                        WcfMasterTool previousMasterTool = masterToolGetter.GetByPrimaryKey(masterToolId);
                        if (previousMasterTool == null)
                            throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError>()
                                { new ValidationError(masterToolId, ValidationErrorTypes.NotFound,
                                    FieldTypes.MasterToolId, masterToolId.ToString(),
                                    string.Format("MasterToolId {0} not found", masterToolId)) });

                        MasterToolFieldMassEditTarget currentUpdate = new MasterToolFieldMassEditTarget(previousMasterTool);
                        bool isChanged = false;
                        ValidationError error = null;

                        // Local function sharing r, currentUpdate, isChanged and error with the
                        // loop body; it is called once per editable field and skips fields whose
                        // column is unmapped.
                        void addToMassUpdate(int columnIdx, string previousValue, Action<FieldUpdate<string>> updateAdder, Func<string, bool> validator = null)
                        {
                            if (columnIdx >= 0)
                            {
                                // Get the field .. validate .. if invalid throw an exception

                                string newValue = GetOptionalStringField(r, columnIdx);
                                // Plain string comparison: a cell equal to the stored value leaves
                                // the field untouched, so re-importing an unchanged sheet yields
                                // no targets.
                                if (newValue != previousValue)
                                {
                                    // The validator lambdas assign error through their out
                                    // parameter before returning, so the throw happens only when
                                    // validation fails and an error object was produced.
                                    if (validator != null && !validator(newValue) && error != null)
                                            throw new ToolControlValidationException(ConditionLocations.MasterToolsFieldImporter_ExecuteImport_ValidationErr,
                                                new List<ValidationError> { error });
                                    updateAdder(new FieldUpdate<string>(newValue));
                                    isChanged = true;
                                }
                            }
                        }

                        // Part number validation also receives the existing tool, while
                        // description validation only sees the new text.
                        addToMassUpdate(partNumberColumnIdx, previousMasterTool.PartNumber,
                            x => currentUpdate.PartNumberUpdate = x, x => WcfMasterToolValidator.ValidatePartNumber(masterToolId, x, previousMasterTool, out error));
                        addToMassUpdate(descriptionColumnIdx, previousMasterTool.Description,
                            x => currentUpdate.DescriptionUpdate = x, x => WcfMasterToolValidator.ValidateDescription(masterToolId, x, out error));

                        if (isChanged)
                            updateTargets.Add(currentUpdate);
                    }
                    catch (ToolControlException ex)
                    {
                        // The row number counts from the start of the whole table, 1-based, so the
                        // fifth DataTable row reports 5; rethrowing leaves the remaining rows
                        // unprocessed.
                        ex.Condition.Details += String.Format("({0}: {1})", GUIStrings.Row, table.Rows.IndexOf(r) + 1);
                        throw;
                    }
                }
            }

            MassMasterToolFieldUpdaterVM vm = new MassMasterToolFieldUpdaterVM(updateTargets, mInfo);
            // The view model is launched and executed in this same call, so the updates run
            // directly after all rows have been collected.
            vm.Launch();
            vm.Execute();
        }
    }
}
