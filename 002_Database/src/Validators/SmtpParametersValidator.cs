/*
 * Validates SMTP settings after replacing four string fields in place with their cleaned-up form.
 * When enabled, the port must be 1 to 65535, the from address must be present and accepted by
 * MailAddress, and the host must be present. Under SSL a user name and any newly supplied password
 * are also required. When disabled, every field and any new password must be blank, otherwise one
 * error is returned. The new password arrives separately from the item.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using System.Net.Mail;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class SmtpParametersValidator
    {
        public static List<ValidationError> Validate(this SmtpParameters item, string updatedPassword, DbConnection dbConnection, bool isServiceDb)
        {
            var output = new List<ValidationError>();
            // Set when the MailAddress constructor throws. It is consulted only after the blank
            // test, so a blank address is reported as missing rather than as invalid.
            var isBadAddress = false;

            item.FromAddress = item.FromAddress.CleanUpString();
            item.FromName = item.FromName.CleanUpString();
            item.HostName = item.HostName.CleanUpString();
            item.UserName = item.UserName.CleanUpString();

            if (item.Enable)
            {
                // For example, 0 and 65536 are rejected, while 25 and 587 pass.
                if (item.HostPort < 1 || item.HostPort > 65535)
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.HostPort, item.HostPort.ToString()));
                }

                // verify the From Address is a valid email address
                try
                {
                    var addr = new MailAddress(item.FromAddress);
                }
                catch
                {
                    isBadAddress = true;
                }

                if (string.IsNullOrWhiteSpace(item.FromAddress))
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.FromAddress, item.FromAddress));
                }
                else if (isBadAddress)
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.FromAddress, item.FromAddress));
                }

                if (string.IsNullOrWhiteSpace(item.HostName))
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.HostName, item.HostName));
                }

                if (item.UseSsl && string.IsNullOrWhiteSpace(item.UserName))
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.UserName, item.UserName));
                }

                // A null updatedPassword means the password is not being changed and passes. Only
                // a supplied password that is empty or whitespace is rejected.
                if (item.UseSsl && updatedPassword != null && string.IsNullOrWhiteSpace(updatedPassword))
                {
                    output.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.EncryptedPassword, string.Empty));
                }
            }
            else
            {
                // Clear setting
                if (!string.IsNullOrWhiteSpace(item.FromAddress) || !string.IsNullOrWhiteSpace(item.FromName) ||
                    !string.IsNullOrWhiteSpace(item.HostName) || !string.IsNullOrWhiteSpace(updatedPassword) ||
                    !string.IsNullOrWhiteSpace(item.UserName))
                {
                    // Leftover values on a disabled configuration produce one generic error rather
                    // than one per field. A null new password counts as blank here.
                    output.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.NotSpecified, string.Empty, "Clear settings flag is set without clearing settings"));
                }
            }
            return output;
        }
    }
}
