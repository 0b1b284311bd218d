/*
 * Checks a local file server entry after trimming its strings. ServerPath is required and limited
 * to 255 characters, and Notes are limited to 255 characters. The path must not already belong to
 * another server entry. All problems found are returned together as a list of ValidationError.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfLocalFileServerValidator
    {
        public const int LOCALFILESERVER_SERVERPATH_MAX_LENGTH = 255;
        public const int LOCALFILESERVER_NOTES_MAX_LENGTH = 255;
        public static List<ValidationError> Validate(this WcfLocalFileServer lfs, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            lfs.CleanUpStringProperties();
            var errors = new List<ValidationError>();
            // serverpath can't be empty
            if (string.IsNullOrWhiteSpace(lfs.ServerPath))
            {
                // When the path is blank, only this error is raised; the notes length and
                // uniqueness checks run only when a path is present.
                errors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.ServerPath, lfs.ServerPath));
            }
            else
            {
                // serverpath can't be longer than the lengh in the database
                if (lfs.ServerPath?.Length > LOCALFILESERVER_SERVERPATH_MAX_LENGTH)
                {
                    errors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.ServerPath, lfs.ServerPath, $"{ToolControlSystem.LocalizedText.GUIStrings.Max} = {LOCALFILESERVER_SERVERPATH_MAX_LENGTH}"));
                }
                // notes can't be longer than the lengh in the database
                if (lfs.Notes?.Length > LOCALFILESERVER_NOTES_MAX_LENGTH)
                {
                    // The Notes error uses FieldTypes.Undefined, so the field is identified
                    // through the localized "Notes" label in the detail text.
                    errors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.Undefined, lfs.Notes, $"{ToolControlSystem.LocalizedText.GUIStrings.Notes}: {ToolControlSystem.LocalizedText.GUIStrings.Max} = {LOCALFILESERVER_NOTES_MAX_LENGTH}"));
                }
                // serverpath has to be unique
                var existing = new WcfLocalFileServerGetter(dbConnection, null, null).GetAll().FirstOrDefault(i => i.ServerPath == lfs.ServerPath && i.Id != lfs.Id);
                if (existing != null)
                {
                    errors.Add(new ValidationError(lfs.Id, FieldTypes.ServerPath, existing.Id, lfs.ServerPath));
                }

                errors.Add(new ValidationError(lfs.Id, ValidationErrorTypes.InvalidValue, FieldTypes.ServerPath, lfs.ServerPath, "to do : validate path"));
            }

            return errors;
        }
    }
}
