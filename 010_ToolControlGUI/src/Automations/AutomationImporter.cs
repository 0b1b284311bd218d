/*
 * Imports automations from a table whose columns the user has mapped to the fields offered by
 * PreLaunchProcessingAndProvideFields. The importer declares the Automations tab permission at the
 * root location as what the base importer checks. ExecuteImport turns each row from the starting
 * row onward into a WcfAutomation, either a removal by object id or a full definition, then
 * validates and collects it. Only when every row succeeds is the whole batch sent in one
 * multi-update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Database.Validators;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Shared.Importers;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.EventLog;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Automations
{
    public class AutomationImporter : AbstractImporter
    {
        /// <summary>
        /// The integer values of these members are the field ids matched against mapped columns, so
        /// reordering them changes the mapping.
        /// </summary>
        private enum AutomationImportMappableFields { ObjectId, Name, TriggerAction, ConditionalSerialized, ActionSerialized };

        public override ConditionLocations SelectHeaderRowCommandLocation { get; } = ConditionLocations.SelectHeaderRow;
        public override ConditionLocations HeaderChoiceChangeCommandLocation { get; } = ConditionLocations.HeaderChoiceChange;
        public override ConditionLocations ImportExecuteLocation { get; } = ConditionLocations.ImportExecute;
        public override string DisplayName { get; } = GUIStrings.Automations;

        public AutomationImporter(IDisplayManagerInfo info) : base(info)
        { }

        protected override int? GetPermissionLocationId()
        {
            return EventLog.ROOT_LOCATION_ID;
        }

        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions> { Permissions.AutomationsTab };
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId> 
            {
                new NameId((int)AutomationImportMappableFields.ObjectId, GUIStrings.IdentificationAbbreviation),
                new NameId((int)AutomationImportMappableFields.Name, GUIStrings.Name), 
                new NameId((int)AutomationImportMappableFields.TriggerAction, GUIStrings.Trigger), 
                new NameId((int)AutomationImportMappableFields.ConditionalSerialized, GUIStrings.Conditional),
                new NameId((int)AutomationImportMappableFields.ActionSerialized, GUIStrings.Action),
            };
        }

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            // A negative result means the action column is unmapped; the import stops before any
            // row is read.
            if (0 > FindMappedColumn((int)AutomationImportMappableFields.ActionSerialized, mappedColumns))
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.CustomImporterMappingError, ImportExecuteLocation,
                    "Action column must be included"));
            }

            // Rows before startingRow are skipped: with startingRow 1 on a five-row table, rows at
            // indices 1 to 4 are imported.
            List<DataRow> rows = new List<DataRow>();
            for (int r = startingRow; r < table.Rows.Count; ++r)
            {
                rows.Add(table.Rows[r]);
            }

            int objectIdColumn = FindMappedColumn((int)AutomationImportMappableFields.ObjectId, mappedColumns);
            int nameColumn = FindMappedColumn((int)AutomationImportMappableFields.Name, mappedColumns);
            // Index of the mapped trigger column, read below as the LogActions value.
            int actionColumn = FindMappedColumn((int)AutomationImportMappableFields.TriggerAction, mappedColumns);
            int conditionalColumn = FindMappedColumn((int)AutomationImportMappableFields.ConditionalSerialized, mappedColumns);

            List<WcfAutomation> automations = new List<WcfAutomation>();
            foreach (DataRow row in rows)
            {
                try
                {
                    string actionSerialized = GetOptionalStringField(row, mappedColumns, (int)AutomationImportMappableFields.ActionSerialized);
                    WcfAutomation updateAutomation;
                    // A blank action means removal, so only the object id is required; other
                    // mapped fields are ignored for that row.
                    if (string.IsNullOrWhiteSpace(actionSerialized))
                    {
                        // removing automation by object id
                        updateAutomation = new WcfAutomation(GetRequiredIntField(row, objectIdColumn, FieldTypes.ObjectIdNumber, ImportExecuteLocation));
                    }
                    else
                    {
                        updateAutomation = new WcfAutomation(
                            GetRequiredIntField(row, objectIdColumn, FieldTypes.ObjectIdNumber, ImportExecuteLocation),
                            GetRequiredStringField(row, nameColumn, FieldTypes.NameInternal, ImportExecuteLocation),
                            (LogActions)GetRequiredIntField(row, actionColumn, FieldTypes.Enum, ImportExecuteLocation, "Trigger column"),
                            GetRequiredStringField(row, conditionalColumn, FieldTypes.Enum, ImportExecuteLocation, null, "Conditional column"),
                            actionSerialized);
                    }

                    // validate
                    List<ValidationError> errors = WcfAutomationValidator.Validate(updateAutomation);
                    // A row that fails validation stops the import; nothing has been sent yet,
                    // because updates go out only after the loop.
                    if (errors.Any())
                    {
                        throw new ToolControlValidationException(ImportExecuteLocation, errors);
                    }

                    automations.Add(updateAutomation);
                }
                catch (ToolControlException ex)
                {
                    // Appends the row's 1-based position in the whole table, not relative to
                    // startingRow: the row at index 3 is reported as row 4. The exception is
                    // rethrown, so no automations from this import are sent.
                    ex.Condition.Details += string.Format("({0}: {1})", GUIStrings.Row, table.Rows.IndexOf(row) + 1);
                    throw;
                }
            }

            // All collected automations go to the service together, after every row has parsed and
            // validated.
            new AutomationGuiMultiUpdater(automations).Execute(mInfo);
        }
    }
}
