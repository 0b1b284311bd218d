/*
 * Checks a WcfEmployee before it is saved and collects the problems it finds as a list of
 * ValidationError instead of stopping at the first. Validate trims the strings, then tests each
 * field in turn. It shares one EmployeeDb for the customer id, user name and badge uniqueness
 * lookups, and uses the location getter for the home location. It also changes some fields in
 * place, so the caller's item comes back modified: a blank CustomerId or CellPhone becomes null,
 * the temporary badge is trimmed and punctuation is stripped from the phone number. The badge and
 * user-name checks are also public so a single field can be validated from a connection.
 */
using Common;
using Database.Update;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfEmployeeValidator
    {
        /// <summary>
        /// Each limit is tested with &gt;, so a value exactly at the limit passes; for example, a
        /// 55-character email is accepted and a 56-character one is reported.
        /// </summary>
        public const int EMPLOYEE_CUSTOMERID_MAX_LENGTH = 255;
        public const int EMPLOYEE_EMAIL_MAX_LENGTH = 55;
        public const int EMPLOYEE_CELLPHONE_MAX_LENGTH = 55;
        public const int EMPLOYEE_NAME_SEGMENT_MAX_LENGTH = 50;
        public const int MAX_BADGE_LENGTH = 50;
        public const int EMPLOYEE_USERNAME_MAX_LENGTH = 55;
        /// <summary>
        /// Validate wcf employee
        /// </summary>
        /// <param name="item"></param>
        /// <param name="dbConnection"></param>
        /// <returns></returns>
        public static List<ValidationError> Validate(this WcfEmployee item, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            item.CleanUpStringProperties();
            var errors = new List<ValidationError>();
            // This one EmployeeDb is passed to the private badge and user-name helpers, so all
            // uniqueness lookups in a call use the same connection.
            var tableDb = new EmployeeDb(dbConnection, isServiceDb);
            // The display name is refreshed first so that the emptiness check below tests the
            // refreshed value rather than whatever the caller sent.
            item.DisplayNameRefresh();
            if (string.IsNullOrWhiteSpace(item.DisplayName))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.String, item.DisplayName));
            }

            ValidationError error;
            // A null CustomerId is not validated at all, and a whitespace-only one is cleared to
            // null without an error being reported.
            if (item.CustomerId != null)
            {
                if (string.IsNullOrWhiteSpace(item.CustomerId))
                {
                    item.CustomerId = null;
                }
                else
                {
                    // A result of -1 means no employee holds this customer id. A match on the
                    // item's own Id is the record being edited and is not a conflict.
                    var id = tableDb.GetIdForCustomerId(item.CustomerId);
                    if (id != -1)
                    {
                        if (id != item.Id)
                        {
                            errors.Add(new ValidationError(item.Id, FieldTypes.EmployeeCustomerId, id, item.CustomerId));
                        }
                    }

                    // The length is still checked when a duplicate was found, so one customer id
                    // can produce two errors.
                    if (item.CustomerId.Length > EMPLOYEE_CUSTOMERID_MAX_LENGTH)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeCustomerId, item.CustomerId));
                    }
                }
            }

            // Each helper reports at most one error, the first rule that failed, through the
            // shared out variable.
            if (!ValidateUserName(item.UserName, item.Id, tableDb, out error))
            {
                errors.Add(error);
            }

            if (!ValidateBadge(item.Badge, item.Id, tableDb, out error))
            {
                errors.Add(error);
            }

            if (item.TemporaryBadge != null)
            {
                // A temporary badge object whose Badge is blank is reported as missing. A null
                // TemporaryBadge is skipped entirely.
                if (string.IsNullOrWhiteSpace(item.TemporaryBadge.Badge))
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.TemporaryBadge, item.TemporaryBadge.Badge));
                }
                else
                {
                    // normalize the temporary badge input (remove any leading or trailing whitespace)
                    if (item.TemporaryBadge.Badge != null)
                    {
                        item.TemporaryBadge.Badge = item.TemporaryBadge.Badge.Trim();
                        // A temporary badge equal to the employee's own permanent badge is
                        // rejected as non-unique. The comparison uses the trimmed value.
                        if (item.TemporaryBadge.Badge == item.Badge)
                        {
                            errors.Add(new ValidationError(item.Id, ValidationErrorTypes.NonUniqueValue, FieldTypes.TemporaryBadge, item.TemporaryBadge.Badge));
                        }
                    }

                    if (!ValidateBadge(item.TemporaryBadge.Badge, item.Id, tableDb, out error))
                    {
                        errors.Add(error);
                    }
                }
            }

            if (!string.IsNullOrEmpty(item.CellPhone))
            {
                // Spaces, hyphens and parentheses are removed, so "(555) 123-4567" becomes
                // "5551234567". Input made only of those characters ends up empty and is then set
                // to null.
                item.CellPhone = item.CellPhone.Replace(" ", string.Empty).Replace("-", string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
                if (string.IsNullOrWhiteSpace(item.CellPhone))
                {
                    item.CellPhone = null;
                }
                else
                {
                    // After stripping, the number must be exactly ten digits. "5551234567" passes,
                    // while "+15551234567" fails because of the plus sign and its 11 digits.
                    if (!Regex.Match(item.CellPhone, @"^([0-9]{10})$").Success)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InvalidValue, FieldTypes.EmployeeCellPhone, item.CellPhone));
                    }

                    // A phone number requires a carrier, and a carrier value of 0 counts as
                    // missing.
                    if (item.Carrier == null || item.Carrier == 0)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.EmployeeCarrier, item.Carrier.ToString()));
                    }

                    if (item.CellPhone?.Length > EMPLOYEE_CELLPHONE_MAX_LENGTH)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeCellPhone, item.CellPhone));
                    }
                }
            }

            // This is the reverse rule: a carrier without a phone number is an error. It also
            // catches a phone that was cleared to null above.
            if (item.Carrier != null && item.Carrier != 0 && string.IsNullOrEmpty(item.CellPhone))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.EmployeeCellPhone, item.CellPhone));
            }

            if (!string.IsNullOrEmpty(item.Email))
            {
                if (!IsValidEmail(item.Email))
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InvalidValue, FieldTypes.EmployeeEmail, item.Email));
                }
                if (item.Email.Length > EMPLOYEE_EMAIL_MAX_LENGTH)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeEmail, item.Email));
                }
            }

            // verify the home location is valid
            var homeLocation = new Getters.WcfLocationGetter(dbConnection, null, null)
                        .GetByPrimaryKey(item.HomeLocationId);
            // The home location is rejected when it is not found, is deactivated, or has a type
            // that is not a valid general home. When it is not found, the reported value is null.
            if (homeLocation == null || homeLocation.Deactivated || !homeLocation.LocationType.IsValidGeneralHomeLocation())
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InvalidValue, FieldTypes.HomeLocation, homeLocation?.DisplayName));
            }

            // A null name part skips its check, because a lifted comparison with null is false.
            if (item.LastName?.Length > EMPLOYEE_NAME_SEGMENT_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeLastName, item.LastName));
            }

            if (item.FirstName?.Length > EMPLOYEE_NAME_SEGMENT_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeFirstName, item.FirstName));
            }

            if (item.MiddleInitial?.Length > EMPLOYEE_NAME_SEGMENT_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeMiddleInitial, item.MiddleInitial));
            }

            if (item.Title?.Length > EMPLOYEE_NAME_SEGMENT_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeTitle, item.Title));
            }

            return errors;
        }

        static bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Validate badge
        /// </summary>
        /// <param name="badge"></param>
        /// <param name="employeeId"></param>
        /// <param name="dbConnection"></param>
        /// <returns></returns>
        public static bool ValidateBadge(string badge, int employeeId, System.Data.Common.DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            // These public overloads build their own EmployeeDb from a connection, so a single
            // badge or user name can be checked outside a full employee validation.
            return ValidateBadge(badge, employeeId, new EmployeeDb(dbConnection, isServiceDb), out error);
        }

        public static bool ValidateUserName(string userName, int employeeId, System.Data.Common.DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            return ValidateUserName(userName, employeeId, new EmployeeDb(dbConnection, isServiceDb), out error);
        }

        static bool ValidateBadge(string badge, int employeeId, EmployeeDb employeeDb, out ValidationError error)
        {
            error = null;
            // A null badge means the badge was not supplied and passes. Only a present but blank
            // badge is reported as missing.
            if (badge != null)
            {
                if (string.IsNullOrWhiteSpace(badge))
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.MissingRequiredField, FieldTypes.EmployeeBadge, badge);
                    return false;
                }
                else if (badge.Length > MAX_BADGE_LENGTH)
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeBadge, badge, MAX_BADGE_LENGTH.ToString());
                    return false;
                }
                // The database is queried only after the format checks pass. A badge held by
                // another employee fails, while a badge held by this employee (a re-save) passes.
                var employee = employeeDb.GetByBadge(badge);
                if (employee != null && employee.Id != employeeId)
                {
                    error = new ValidationError(employeeId, FieldTypes.EmployeeBadge, employee.Id, badge);
                    return false;
                }
            }
            return true;
        }

        static bool ValidateUserName(string userName, int employeeId, EmployeeDb employeeDb, out ValidationError error)
        {
            error = null;
            if (userName != null)
            {
                if (string.IsNullOrWhiteSpace(userName))
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.MissingRequiredField, FieldTypes.EmployeeUserName, userName);
                    return false;
                }
                else if (userName.Length > EMPLOYEE_USERNAME_MAX_LENGTH)
                {
                    error = new ValidationError(employeeId, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.EmployeeUserName, userName, EMPLOYEE_USERNAME_MAX_LENGTH.ToString());
                    return false;
                }
                // As with customer ids, -1 means no employee has this user name, and a match on
                // the employee's own id is allowed.
                var id = employeeDb.GetIdForUserName(userName);
                if (id != -1 && id != employeeId)
                {
                    error = new ValidationError(employeeId, FieldTypes.EmployeeUserName, id, userName);
                    return false;
                }
            }
            return true;
        }
    }
}
