/*
 * Checks a whole master tool update by combining the validators for its parts. The stored master
 * tool with the update's Id is loaded once. It decides whether a missing MasterTool is allowed,
 * and it is passed on as the previous version and as the expected id for the master tool data.
 * Maintenance limits are checked inline, and the kit template, quantity monitors and master tool
 * data are checked only when present.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfMasterToolUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfMasterToolUpdate update, DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache, bool isServiceDb)
        {
            update.CleanUpStringProperties();

            var errors = new List<ValidationError>();

            // The result is null when no master tool with this Id is stored yet.
            var masterToolDuplicate = new WcfMasterToolGetter(dbConnection, udfCache).GetByPrimaryKey(update.Id);

            if (update.MasterTool == null)
            {
                // The update may leave out MasterTool only when one is already stored; otherwise
                // an Absence error is added with id -1.
                if (masterToolDuplicate == null)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.Absence, FieldTypes.Unknown, string.Empty, nameof(update.MasterTool)));
                }
            }
            else
            {
                errors.AddRange(update.MasterTool.Validate(masterToolDuplicate, dbConnection, update.UserDefinedFieldIndeces, udfCache));
            }
            
            if (update.MasterMaintenances != null)
            {
                foreach (var mm in update.MasterMaintenances)
                {
                    // Each entry pairs an overdue limit with its warning limit, together with a
                    // display name used in messages.
                    var limitPairs = new[]
                    {
                        (Name: GUIStrings.Days, Overdue: mm.OverdueDays, Warning: mm.WarningDays),
                        (Name: GUIStrings.MaintenanceCycles, Overdue: mm.OverdueMaintCycles, Warning: mm.WarningMaintCycles),
                        (Name: GUIStrings.MaintenanceIssues, Overdue: mm.OverdueIssues, Warning: mm.WarningIssues),
                        (Name: GUIStrings.MaintenanceUses, Overdue: mm.OverdueUses, Warning: mm.WarningUses)
                    };

                    // A maintenance with no non-zero overdue limit gets one Absence error, and
                    // continue skips its warning checks.
                    if (limitPairs.All(ml => ml.Overdue.GetValueOrDefault() == 0))
                    {
                        // The ?? "" gives an empty message when no maintenance type with that id
                        // is found.
                        errors.Add(new ValidationError(update.Id, ValidationErrorTypes.Absence, FieldTypes.MaintenanceLimit, string.Empty, GetMaintenanceTypeName(mm.MaintenanceTypeId, dbConnection) ?? ""));
                        continue;
                    }

                    // A warning is rejected when it is set and either has no overdue limit or is
                    // above it; for example, overdue 30 and warning 35 fails, while warning 30
                    // passes.
                    limitPairs
                        .Where(ml => ml.Warning != null && (ml.Overdue == null || ml.Warning > ml.Overdue))
                        .ToList()
                        .ForEach(ml => errors.Add(new ValidationError(update.Id, ValidationErrorTypes.Match, FieldTypes.MaintenanceWarning, ml.Name, $"{GetMaintenanceTypeName(mm.MaintenanceTypeId, dbConnection)}: {ml.Name}\n{GUIStrings.MaintenanceWarningMustBeLessThanStandardPeriod}")));
                }
            }

            if (update.KitTemplate != null)
            {
                errors.AddRange(update.KitTemplate.Validate(dbConnection, udfCache));
            }

            if (update.ToolQuantityMonitors != null)
            {
                errors.AddRange(update.ToolQuantityMonitors.Validate());
            }

            if (update.MasterToolData != null)
            {
                // A new master tool passes a null id, which makes WcfMasterToolDataValidator skip
                // its id check.
                errors.AddRange(update.MasterToolData.Validate(masterToolDuplicate?.Id));
            }

            return errors;
        }

        /// <summary>
        /// Returns null when no maintenance type with that id exists.
        /// </summary>
        private static string GetMaintenanceTypeName(int id, DbConnection dbConnection)
        {
            return new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(id)?.DisplayName;
        }
    }
}
