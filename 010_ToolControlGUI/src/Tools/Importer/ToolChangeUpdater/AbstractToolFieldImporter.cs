/*
 * Turns rows of an imported sheet into edits of three string fields on existing tool records:
 * customer ID, serial number and tag. The edits go to a mass-edit screen for confirmation.
 * ExecuteImport first lets the subclass resolve its own columns, then opens one database
 * connection and runs the subclass's pre-loop preparation once. For each row it asks the subclass
 * which tool the row refers to, validates and records every field whose cell differs from the
 * stored value, and has PermissionChecker vet the home location of each changed tool. Subclasses
 * supply the field ids, the column lookup, the preparation and the tool lookup.
 */
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using static ToolControlSystem.BaseObjectTarget;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    /// <summary>
    /// Base for importers whose rows point at an existing tool in a subclass-specific way and carry
    /// new customer ID, serial number and tag values.
    /// </summary>
    internal abstract class AbstractToolFieldImporter : AbstractImporter
    {
        public override string DisplayName { get; }

        /// <summary>
        /// Field ids that ExecuteImport looks up in the column mapping; a field whose column is not
        /// found (negative index) is simply not updated.
        /// </summary>
        protected abstract int CustomerIdFieldId { get; }
        protected abstract int SerialNumberFieldId { get; }
        protected abstract int TagFieldId { get; }

        protected AbstractToolFieldImporter(IDisplayManagerInfo info, string displayName) : base(info)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// PermissionChecker later requires every permission returned by GetRequiredPermissions at
        /// each changed tool's home location.
        /// </summary>
        protected override List<Permissions> GetImporterSpecificRequiredPermissions()
        {
            return new List<Permissions> { Permissions.UpdateToolInstanceInformation };
        }

        /// <summary>
        /// Called first in ExecuteImport so a subclass can resolve, and if it chooses insist on,
        /// its own key columns before any row is read.
        /// </summary>
        protected abstract void SpecificGetColumnIndexes(NameId[] mappedColumns);

        protected override void ExecuteImport(DataTable table, int startingRow, NameId[] mappedColumns)
        {
            SpecificGetColumnIndexes(mappedColumns);

            var customerIdIdx = FindMappedColumn(CustomerIdFieldId, mappedColumns);
            var serialNumberIdx = FindMappedColumn(SerialNumberFieldId, mappedColumns);
            var tagIdx = FindMappedColumn(TagFieldId, mappedColumns);
            // At least one of the three editable fields must be mapped; with none there is nothing
            // to update, so the import stops before the database is opened.
            if((customerIdIdx < 0) && (serialNumberIdx < 0) && (tagIdx < 0))
            {
                throw new ToolControlException(
                    new ConditionInfo(
                        ConditionCodes.InvalidConfiguration,
                        ImportExecuteLocation,
                        "Import/Update must include at least one instance field column"
                    )
                );
            }

            // Rows before startingRow are left out; e.g. startingRow 2 on a 10-row table yields
            // the rows at indexes 2 through 9.
            var rows = new List<DataRow>();
            for(int i = startingRow; i < table.Rows.Count; i++)
            {
                rows.Add(table.Rows[i]);
            }

            var currentUpdates = new List<ToolChangeUpdateMassEditTarget>();
            // One connection serves the getter, the permission checker, the subclass preparation
            // and every validator in the loop; it is closed before the edit screen is created and
            // is not passed to it.
            using(var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();

                var toolGetter = new WcfToolGetter(dbConnection);
                var permissions = new PermissionChecker(dbConnection, this);

                // Runs once, after the connection is open and before any row, so a subclass can
                // load data that every row lookup needs.
                SpecificPreLoopPrep(dbConnection);

                foreach(var r in rows)
                {
                    try
                    {
                        // A null result means the subclass chose to skip this row; the row then
                        // yields no update and no error.
                        var previousTool = SpecificGetToolToUpdate(r, toolGetter);
                        if(previousTool == null)
                        {
                            continue;
                        }
                        var toolId = previousTool.ID;

                        var currentUpdate = new ToolInstanceFieldMassEditUpdate(previousTool);

                        // isChanged and error are captured by the local function and the validator
                        // lambdas; error is shared by all three validators through their out
                        // arguments, so it holds the result of the most recent validation.
                        var isChanged = false;
                        ValidationError error = null;
                        // CustomerId Proc
                        UpdateIfNeeded(customerIdIdx, previousTool.CustomerID, x => currentUpdate.CustomerIdUpdate = x, x => WcfToolValidator.ValidateCustomerId(toolId, x, previousTool.DeviceLocationID, dbConnection, false, out error));
                        // SerialNumber Proc
                        UpdateIfNeeded(serialNumberIdx, previousTool.SerialNumber, x => currentUpdate.SerialNumberUpdate = x, x => WcfToolValidator.ValidateSerialNumber(toolId, x, out error));
                        // Tag proc
                        UpdateIfNeeded(tagIdx, previousTool.Tag, x => currentUpdate.TagUpdate = x, x => WcfToolValidator.ValidateTag(x, toolId, previousTool.DeviceLocationID, dbConnection, false, out error));

                        // Rows whose mapped cells all equal the stored values add nothing and skip
                        // the permission check.
                        if(!isChanged)
                        {
                            continue;
                        }

                        var homeLocId = currentUpdate.PreviousTool.HomeLocationID;
                        // Checked only for tools that actually change; throws if the employee
                        // lacks any required permission at the tool's home location or that
                        // location cannot be a tool home.
                        permissions.CheckLocation(homeLocId, toolId, mInfo.CurrentEmployee.Id, ImportExecuteLocation);

                        currentUpdates.Add(new ToolChangeUpdateMassEditTarget(currentUpdate, homeLocId));

                        // Compares one mapped cell with the stored value and, when they differ,
                        // validates and records the new value. Comparison is ordinal string
                        // equality, so 'ab12' against 'AB12' counts as a change, and a cell read
                        // as null against a non-null stored value records an update to null.
                        void UpdateIfNeeded(int columnIdx, string previousValue, Action<FieldUpdate<string>> updateAdder, Func<string, bool> validator = null)
                        {
                            if(columnIdx < 0)
                            {
                                return;
                            }

                            var value = GetOptionalStringField(r, columnIdx, null);
                            if(value != previousValue)
                            {
                                // The row is rejected only when the validator returns false and
                                // has supplied an error, which is wrapped in a validation
                                // exception.
                                if(!validator(value) && (error != null))
                                {
                                    throw new ToolControlValidationException(ConditionLocations.ToolInstanceFieldMassEditMaintenanceVM_Validate, new List<ValidationError> { error });
                                }
                                updateAdder(new FieldUpdate<string>(value));
                                isChanged = true;
                            }
                        }
                    }
                    catch(ToolControlException tcEx)
                    {
                        // Appends the 1-based position of the row within the whole table, not
                        // within the imported range: a row at index 4 adds '(Row: 5)' with the
                        // localized label. The exception is then rethrown, so the import stops at
                        // the first failing row.
                        tcEx.Condition.Details += $"({GUIStrings.Row}: {table.Rows.IndexOf(r) + 1})";
                        throw;
                    }
                }
            }

            // Now actually ask whether to save updates and update
            var editVm = new MassToolChangeUpdateVM(currentUpdates, mInfo, DisplayName, (mInfo as IDeviceInfoBase)?.DeviceLocation?.Id ?? -1);
            // The device location passed above falls back to -1 when mInfo is not an
            // IDeviceInfoBase or has no device location. Launch runs before Execute.
            editVm.Launch();
            editVm.Execute();
        }

        protected abstract void SpecificPreLoopPrep(DbConnection dbConnection);

        /// <summary>
        /// Returns the existing tool a row refers to, or null to skip the row; throwing ends the
        /// import.
        /// </summary>
        protected abstract WcfTool SpecificGetToolToUpdate(DataRow r, WcfToolGetter toolGetter);
    }

    /// <summary>
    /// Checks, once per home location, that an employee may edit tools there. Every permission the
    /// importer requires must hold at that location, and the location's type must be a valid tool
    /// home.
    /// </summary>
    internal class PermissionChecker
    {
        private readonly List<Permissions> mRequiredPermissions;
        private readonly Database.Update.LocationTreeDb mLocTreeDb;
        private readonly WcfLocationGetter mLocationGetter;
        /// <summary>
        /// Locations that already passed both checks. A location is added only after success, so a
        /// failing one is never cached.
        /// </summary>
        private readonly List<int> mLocationsChecked;

        public PermissionChecker(DbConnection dbConnection, ToolControlGUI.Shared.Importers.AbstractImporter importer)
        {
            mRequiredPermissions = importer.GetRequiredPermissions();

            mLocTreeDb = new Database.Update.LocationTreeDb(dbConnection);
            mLocationGetter = new WcfLocationGetter(dbConnection);
            mLocationsChecked = new List<int>();
        }

        public void CheckLocation(int homeLocId, int toolId, int employeeId, ConditionLocations importExecuteLocation)
        {
            if (!mLocationsChecked.Contains(homeLocId))
            {
                // All stops at the first missing permission; an empty permission list counts as
                // authorized.
                var hasAllPermissions = mRequiredPermissions.All((p) => mLocTreeDb.PermissionCheck(employeeId, homeLocId, p));

                if (!hasAllPermissions)
                {
                    var valErr = new ValidationError(
                        updatedId: toolId,
                        validationErrorType: ValidationErrorTypes.NotAuthorized,
                        fieldId: FieldTypes.ToolId,
                        updatedField: toolId.ToString(),
                        detailMessage: $"Not Authorized to edit ToolID {toolId}"
                    );
                    throw new ToolControlValidationException(importExecuteLocation, new List<ValidationError> { valErr });
                }
                var location = mLocationGetter.GetByPrimaryKey(homeLocId);
                // A location the getter cannot find (null) fails the same way as one whose type
                // cannot hold tools.
                if (!(location?.LocationType.IsValidToolHome() == true))
                {
                    var valErr = new ValidationError(
                        updatedId: toolId,
                        validationErrorType: ValidationErrorTypes.InvalidLocation,
                        fieldId: FieldTypes.ToolId,
                        updatedField: toolId.ToString(),
                        detailMessage: $"ToolID {toolId} cannot be edited in location {homeLocId}."
                    );
                    throw new ToolControlValidationException(importExecuteLocation, new List<ValidationError> { valErr });
                }
                mLocationsChecked.Add(homeLocId);
            }
        }
    }
}
