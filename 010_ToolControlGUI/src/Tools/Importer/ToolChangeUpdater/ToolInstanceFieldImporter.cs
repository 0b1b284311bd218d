/*
 * Imports tool field updates in which each row names the tool directly by its tool ID. It offers
 * four mappable columns, sets its warning text at construction, selects no location up front and
 * needs no preparation before the row loop. Each row's ID is looked up by primary key, and an
 * unknown ID stops the import with an IdNotFound validation error.
 */
using Database.Getters;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    internal class ToolInstanceFieldImporter : AbstractToolFieldImporter
    {
        /// <summary>
        /// These values serve both as the mappable field ids and as the CustomerId, SerialNumber
        /// and Tag ids the base class looks up, so they must stay distinct.
        /// </summary>
        private enum ToolInstanceFieldImportMappableFields
        {
            ToolId = 0,
            CustomerId = 1,
            SerialNumber = 2,
            Tag = 3
        }

        public ToolInstanceFieldImporter(IDisplayManagerInfo info) : base(info, displayName: GUIStrings.ToolFieldUpdater)
        {
            WarningMessageLines = new List<string> { GUIStrings.ToolFieldInstanceImporterWarning, GUIStrings.ImportUpdaterWarning };
            WarningContinueLines = new List<string> { GUIStrings.ToolFieldUpdater };
        }

        /// <summary>
        /// No location is selected before import; rights are checked per changed tool's home
        /// location by the base class's PermissionChecker.
        /// </summary>
        protected override int? GetPermissionLocationId()
        {
            return null;
        }

        protected override IEnumerable<NameId> PreLaunchProcessingAndProvideFields()
        {
            return new List<NameId>
            {
                new NameId((int)ToolInstanceFieldImportMappableFields.ToolId, GUIStrings.ToolID),
                new NameId((int)ToolInstanceFieldImportMappableFields.CustomerId, GUIStrings.CustomerId),
                new NameId((int)ToolInstanceFieldImportMappableFields.SerialNumber, GUIStrings.SerialNumber),
                new NameId((int)ToolInstanceFieldImportMappableFields.Tag, GUIStrings.Tag)
            };
        }

        public override ConditionLocations SelectHeaderRowCommandLocation => ConditionLocations.ToolInstanceFieldImporter_SelectHeaderRowCommand;

        public override ConditionLocations HeaderChoiceChangeCommandLocation => ConditionLocations.ToolInstanceFieldImporter_HeaderChoiceChangeCommand;

        public override ConditionLocations ImportExecuteLocation => ConditionLocations.ToolInstanceFieldImporter_Import;

        private int mToolIdColumn;
        /// <summary>
        /// The ID column is stored without a missing-column check; each row then reads it through
        /// GetRequiredIntField.
        /// </summary>
        protected override void SpecificGetColumnIndexes(NameId[] mappedColumns)
        {
            mToolIdColumn = FindMappedColumn((int)ToolInstanceFieldImportMappableFields.ToolId, mappedColumns);
        }

        protected override int CustomerIdFieldId => (int)ToolInstanceFieldImportMappableFields.CustomerId;

        protected override int SerialNumberFieldId => (int)ToolInstanceFieldImportMappableFields.SerialNumber;

        protected override int TagFieldId => (int)ToolInstanceFieldImportMappableFields.Tag;

        protected override void SpecificPreLoopPrep(DbConnection dbConnection)
        {
            
        }

        protected override WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter)
        {
            // The ID cell must hold an integer; a tool not found by that ID throws an IdNotFound
            // validation error.
            var toolId = GetRequiredIntField(r, mToolIdColumn, FieldTypes.ToolId, ImportExecuteLocation);
            var tool = toolGetter.GetByPrimaryKey(toolId);
            if (tool == null)
            {
                var valErr = new ValidationError(
                    updatedId: toolId,
                    validationErrorType: ValidationErrorTypes.IdNotFound,
                    fieldId: FieldTypes.ToolId,
                    updatedField: toolId.ToString(),
                    detailMessage: $"ToolID {toolId} not found"
                );
                throw new ToolControlValidationException(ImportExecuteLocation, new List<ValidationError> { valErr });
            }
            return tool;
        }
    }
}
