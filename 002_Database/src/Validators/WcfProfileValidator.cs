/*
 * Checks a WcfProfile's name before saving and returns a list of errors, empty when the profile
 * passes. After string cleanup, a profile carrying a ReplacementProfileId skips every check.
 * Otherwise the name is required, limited to 255 characters, and looked up through ProfileDb to
 * find another active profile already using it.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfProfile item.
    /// </summary>
    public static class WcfProfileValidator
    {
        public const int PROFILE_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfProfile item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            var profileDb = new Update.ProfileDb(dbConnection, isServiceDb);

            // Replace instead of save conflicting Profiles names
            if (item.ReplacementProfileId != null)
            {
                // The empty list is returned here, so neither a blank name nor a duplicate name is
                // reported for such a profile.
                return result;
            }

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ToolName, item.Name));
            }
            else
            {
                if (item.Name.Length > PROFILE_NAME_MAX_LENGTH)
                {
                    result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.ToolName, item.Name, string.Format("{0} = {1}", GUIStrings.Max, PROFILE_NAME_MAX_LENGTH)));
                }

                // Check for duplicates.

                int duplicateId = profileDb.GetActiveIdByName(item.Name);
                // -1 from GetActiveIdByName means no match, and a match on the item's own Id is
                // the profile itself. The lookup also runs for an over-long name, so one name can
                // produce both a length error and a duplicate error.
                if (duplicateId != -1 && duplicateId != item.Id)
                {
                    result.Add(new ValidationError(item.Id, FieldTypes.ToolName, duplicateId, item.Name));
                }
            }

            return result;
        }
    }
}
