/*
 * Checks authentication parameters and returns every problem as a ValidationError instead of
 * throwing. The employee user name is replaced in place by its cleaned-up form before any check
 * runs. Mode must be a defined AuthenticationMode value. For any mode except SelfContained, at
 * least one user domain is required: the supplied array is used when present, and only a null
 * array falls back to the domains stored in the database.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class AuthenticationParametersValidator
    {
        public static List<ValidationError> Validate(this AuthenticationParameters item, DbConnection dbConnection)
        {
            var output = new List<ValidationError>();

            item.EmployeeUserName = item.EmployeeUserName.CleanUpString();

            if (!Enum.IsDefined(typeof(AuthenticationMode), item.Mode))
            {
                output.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.NotSpecified, item.Mode.ToString(), "AuthenticationMode"));
            }

            // Domains matter only for the domain and Windows user modes; in SelfContained mode an
            // empty or missing domain list is accepted.
            if (item.Mode != AuthenticationMode.SelfContained)
            {
                // This starts true so a non-empty supplied array passes without a database query.
                // An empty supplied array fails even when domains are stored, because the stored
                // list is read only when the array is null.
                var hasUserDomains = true;
                if (item.UserDomains != null)
                {
                    if (item.UserDomains.Length == 0)
                        hasUserDomains = false;
                }
                else
                {
                    hasUserDomains = new Database.Update.UserDomainsDb(dbConnection).GetListOfAll().Count > 0;
                }

                if (!hasUserDomains)
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.ADTrackUserAuthenticate, String.Empty));
                }
            }

            return output;
        }
    }
}
