using System.Collections.Generic;
using Common;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// A generic location must have a unique name, and it cannot be deactivated while parent/child
    /// links still use it.
    /// </summary>
    public static class WcfLocationGenericValidator
    {
        public const int LOCATION_GENERIC_NAME_MAX_LENGTH = 255;
        /// <summary>
        /// Validate wcf generic location
        /// </summary>
        /// <param name="generic"></param>
        /// <param name="dbConnection"></param>
        /// <returns></returns>
        public static List<ValidationError> Validate(this WcfLocationGeneric generic, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            generic.CleanUpStringProperties();
            var errors = new List<ValidationError>();
            var tableDb = new LocationGenericDb(dbConnection, isServiceDb);
            // name can't be empty
            if (string.IsNullOrWhiteSpace(generic.Name))
            {
                errors.Add(new ValidationError(generic.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.String, generic.Name));
            }
            else
            {
                // name can't be longer than the lengh in the database
                if (generic.Name?.Length > LOCATION_GENERIC_NAME_MAX_LENGTH)
                {
                    errors.Add(new ValidationError(generic.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.String, generic.Name, $"{ToolControlSystem.LocalizedText.GUIStrings.Max} = {LOCATION_GENERIC_NAME_MAX_LENGTH}"));
                }
                // name has to be unique
                var id = tableDb.GetIdByName(generic.Name);
                if (id != -1 && id != generic.Id)
                {
                    errors.Add(new ValidationError(generic.Id, FieldTypes.String, id, generic.Name));
                }
            }

            // if we are trying to deactivating a generic location (or any location for that matter)
            // we have to verify that nothing is tied to it. this should normally be disallowed in the
            // UI but just in case it is checked here as well
            var dbGeneric = tableDb.GetById(generic.Id);
            if (dbGeneric != null && !dbGeneric.Deactivated && generic.Deactivated)
            {
                var masterToolParhchilds = new Database.Getters.WcfMasterToolParentChildGetter(
                    dbConnection, null, null)
                    .FilterByLocationGenericsId(generic.Id);
                // if it has any rows, validate error
                if (masterToolParhchilds.Count > 0)
                {
                    // Only the first referencing link is shown in the message; the count itself is
                    // not reported.
                    var first = masterToolParhchilds[0];
                    errors.Add(new ValidationError(generic.Id,
                    ValidationErrorTypes.GenericReferencedAsParentChild,
                    FieldTypes.Deactivated,
                    $"{nameof(first.ParentId)}={first.ParentId}; {nameof(first.ChildId)}={first.ChildId};",
                    $"{ToolControlSystem.LocalizedText.GUIStrings.MasterTool}: {ToolControlSystem.LocalizedText.GUIStrings.Kit}"));
                }
                // Tool parent/child links are checked separately from master-tool links, so both
                // errors can appear together.
                var toolPcs = new Database.Getters.WcfToolsParentChildGetter(
                    dbConnection, null, null)
                    .FilterByLocationGenericId(generic.Id);
                // if it has any rows, validate error
                if (toolPcs.Count > 0)
                {
                    var first = toolPcs[0];
                    errors.Add(new ValidationError(generic.Id,
                    ValidationErrorTypes.GenericReferencedAsParentChild,
                    FieldTypes.Deactivated,
                    $"{nameof(first.ParentId)}={first.ParentId}; {nameof(first.ChildId)}={first.ChildId};",
                    $"{ToolControlSystem.LocalizedText.GUIStrings.Tool}: {ToolControlSystem.LocalizedText.GUIStrings.Kit}"));
                }
            }

            return errors;
        }
    }
}
