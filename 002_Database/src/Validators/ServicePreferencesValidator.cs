/*
 * Validates service preferences and collects every problem instead of stopping at the first one.
 * Validate first gathers the ports of all enabled endpoints into one list. Each enabled port is
 * then checked for range and for appearing more than once in that list. Next come the
 * service-model settings, which are skipped when config files override the service model, then the
 * API ports, the database info through DbInfoValidate, the file server path, the SQL login and the
 * dashboard refresh delay. Private helpers count duplicate ports, match SQL identifiers and test
 * whether a path can be parsed.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class ServicePreferencesValidator
    {
        public static List<ValidationError> Validate(this ServicePreferences item)
        {
            Common.ExtensionMethods.CleanUpStringProperties(item);
            var validationErrors = new List<ValidationError>();
            // tcpPorts ends up holding every enabled port, HTTPS ones included. httpsPorts is kept
            // apart only so it can be de-duplicated before it is merged in.
            var tcpPorts = new List<int>();
            var httpsPorts = new List<int>();

            // When config files override the service model, the TCP, streaming and HTTPS service
            // ports are not collected, so they cannot collide with the API ports.
            if (!item.IsServiceModelOverriddenByConfigFiles)
            {
                if (item.IsTcpServiceEnabled)
                {
                    tcpPorts.Add(item.ServicePort);
                    tcpPorts.Add(item.ServiceStreamingPort);
                }
                if (item.IsHttpsServiceEnabled)
                {
                    httpsPorts.Add(item.ServiceHttpsPort);
                }
            }
            if (item.IsApiHttpEnabled)
            {
                tcpPorts.Add(item.ApiHttpPort);
            }
            if (item.IsApiHttpsEnabled)
            {
                httpsPorts.Add(item.ApiHttpsPort);
            }
            // Distinct lets the service HTTPS port and the API HTTPS port share a number. For
            // example, ServiceHttpsPort 443 and ApiHttpsPort 443 add a single 443. If ServicePort
            // were also 443, that number would appear twice and both TCP-side and HTTPS-side ports
            // would be flagged.
            tcpPorts.AddRange(httpsPorts.Distinct());

            // ServicePort is range-checked whatever the flags say. When TCP is off or overridden,
            // it is not in the list, so the duplicate check fires only if two other enabled ports
            // share its number.
            if (!ServiceConnectionParameters.PortValidator(item.ServicePort)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ServicePort, item.ServicePort.ToString()));
            if (IsPortUsedMoreThanOnce(item.ServicePort, tcpPorts)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.ServicePort, item.ServicePort.ToString()));

            if (!item.IsServiceModelOverriddenByConfigFiles)
            {
                // Unless overridden, at least one of the TCP and HTTPS services must be on. The
                // error is filed against ServicePort with a blank value.
                if (!item.IsHttpsServiceEnabled && !item.IsTcpServiceEnabled) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ServicePort, String.Empty, GUIStrings.CannotBeBlank));

                if (item.IsTcpServiceEnabled)
                {
                    if (!ServiceConnectionParameters.PortValidator(item.ServiceStreamingPort)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.StreamingServicePort, item.ServiceStreamingPort.ToString()));
                    if (IsPortUsedMoreThanOnce(item.ServiceStreamingPort, tcpPorts)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.StreamingServicePort, item.ServiceStreamingPort.ToString()));
                }
                if (item.IsHttpsServiceEnabled)
                {
                    // Uri.CheckHostName returns Unknown for a null, empty or malformed name, so a
                    // missing HTTPS host name is rejected here.
                    if (Uri.CheckHostName(item.ServiceHttpsHostName) == UriHostNameType.Unknown) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ServiceHttpsHostName, item.ServiceHttpsHostName));
                    if (!ServiceConnectionParameters.PortValidator(item.ServiceHttpsPort)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ServiceHttpsPort, item.ServiceHttpsPort.ToString()));
                    if (IsPortUsedMoreThanOnce(item.ServiceHttpsPort, tcpPorts)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.ServiceHttpsPort, item.ServiceHttpsPort.ToString()));
                    // pathError records whether either overridden path failed on its own. The
                    // combined check of the two paths runs only when both passed individually,
                    // which avoids reporting the same path twice.
                    var pathError = false;
                    if (item.IsHttpsServicePathOverridden && !ServiceConnectionParameters.HttpsPathValidator(item.HttpsServicePath))
                    {
                        pathError = true;
                        // "NULL" stands in for a null path in the error text.
                        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.HttpsServicePath, item.HttpsServicePath ?? "NULL"));
                    }
                    if (item.IsHttpsStreamingPathOverridden && !ServiceConnectionParameters.HttpsPathValidator(item.HttpsStreamingPath))
                    {
                        pathError = true;
                        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.HttpsStreamingPath, item.HttpsStreamingPath ?? "NULL"));
                    }
                    // The combined check runs only when both paths are overridden. Null paths are
                    // passed as empty strings, and a failure is reported as DuplicateData against
                    // the service path.
                    if (!pathError && item.IsHttpsServicePathOverridden && item.IsHttpsStreamingPathOverridden && !ServiceConnectionParameters.HttpsPathsValidator(item.HttpsServicePath ?? string.Empty, item.HttpsStreamingPath ?? string.Empty))
                    {
                        // "EMPTY" is shown when the service path is null or empty.
                        var servicePath = string.IsNullOrEmpty(item.HttpsServicePath) ? "EMPTY" : item.HttpsServicePath;
                        validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.HttpsServicePath, servicePath));
                    }
                }
                // Throttling and the two auto-clear day counts are checked only when their flag is
                // on. Zero or negative fails; for example, AutoClearHistoryDays 0 with auto-clear
                // on is rejected.
                if (item.IsServiceThrottlingOverriden && item.ServiceThrottling <= 0)
                {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ServiceThrottling, item.ServiceThrottling.ToString(), "Must be greater than zero" ));
                }
                if (item.IsAutoClearHistoryEnabled && item.AutoClearHistoryDays <= 0)
                {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.AutoClearHistoryDays, item.AutoClearHistoryDays.ToString(), "Must be greater than zero"));
                }
                if (item.IsAutoClearArchiveImagesEnabled && item.AutoClearArchiveImageDays <= 0)
                {
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.AutoClearArchiveImageDays, item.AutoClearArchiveImageDays.ToString(), "Must be greater than zero"));
                }
            }
            // API ports are checked even when the service model is overridden, matching how they
            // were added to the port list.
            if (item.IsApiHttpEnabled)
            {
                if (!ServiceConnectionParameters.PortValidator(item.ApiHttpPort)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.ApiHttpPort, item.ApiHttpPort.ToString()));
                if (IsPortUsedMoreThanOnce(item.ApiHttpPort, tcpPorts)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.ApiHttpPort, item.ApiHttpPort.ToString()));
            }
            if (item.IsApiHttpsEnabled)
            {
                // API HTTPS port errors are filed under WebServicePort with a legacy-port hint
                // rather than under an API field.
                if (!ServiceConnectionParameters.PortValidator(item.ApiHttpsPort)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.WebServicePort, item.ApiHttpsPort.ToString(), "Legacy web service port"));
                if (IsPortUsedMoreThanOnce(item.ApiHttpsPort, tcpPorts)) validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateData, FieldTypes.WebServicePort, item.ApiHttpsPort.ToString(), "Legacy web service port"));
            }
            // Database info errors are appended after all port errors.
            validationErrors.AddRange(item.DbInfoValidate());

            // A null path skips the check entirely. A whitespace-only path is reported as missing.
            // Any other path must parse, and the parser's exception message becomes the hint.
            if (item.FileServerPath != null)
            {
                if (string.IsNullOrWhiteSpace(item.FileServerPath))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.FileServerPath, item.FileServerPath));
                else if (!IsValidPath(item.FileServerPath, out var ex))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.FileServerPath, item.FileServerPath, ex.Message));
            }

            // Without Windows authentication, a whitespace-only user name or password fails here.
            if (!item.DatabaseUseWindowsAuthentication)
            {
                if(string.IsNullOrWhiteSpace(item.DatabaseUser))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.UserName, String.Empty));

                if (string.IsNullOrWhiteSpace(item.DatabasePassword_V9_0_6_X))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.EncryptedPassword, String.Empty));
            }

            // Both limits are inclusive; only values strictly outside the minimum and maximum
            // constants fail.
            if (item.DashboardRefreshDelaySeconds > ServicePreferences.DASHBOARD_REFRESH_DELAY_SECONDS_MAX || item.DashboardRefreshDelaySeconds < ServicePreferences.DASHBOARD_REFRESH_DELAY_SECONDS_MIN)
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.NotSpecified, item.DashboardRefreshDelaySeconds.ToString(),
                    $"{GUIStrings.AdminDashboardRefreshDelay}: {GUIStrings.Limit} {ServicePreferences.DASHBOARD_REFRESH_DELAY_SECONDS_MIN} - {ServicePreferences.DASHBOARD_REFRESH_DELAY_SECONDS_MAX}"));

            return validationErrors;
        }

        /// <summary>
        /// The threshold is more than one because each enabled port was itself added to the list,
        /// so one occurrence is its own entry.
        /// </summary>
        private static bool IsPortUsedMoreThanOnce(int portNumber, List<int> usedPorts)
        {
            return usedPorts.Count(p => p == portNumber) > 1;
        }

        /// <summary>
        /// The server must be non-empty. The database name, and the user when Windows
        /// authentication is off, each get at most one error, tested in order: missing, longer than
        /// 128 characters, then not matching the identifier pattern.
        /// </summary>
        public static List<ValidationError> DbInfoValidate(this ServicePreferences item)
        {
            var validationErrors = new List<ValidationError>();
            if (String.IsNullOrEmpty(item.DatabaseServer))
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.Server, item.DatabaseServer));
            if (String.IsNullOrEmpty(item.DatabaseName))
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.DatabaseName, item.DatabaseName));
            else if (item.DatabaseName.Length > 128)
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ExceedsCharacterLimit, FieldTypes.DatabaseName, item.DatabaseName));
            else if(!SqlServerIdentifierIsValid(item.DatabaseName))
                validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.DatabaseName, item.DatabaseName));
            if (!item.DatabaseUseWindowsAuthentication)
            {
                if (String.IsNullOrEmpty(item.DatabaseUser))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.UserName, item.DatabaseUser));
                else if (item.DatabaseUser.Length > 128)
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.ExceedsCharacterLimit, FieldTypes.UserName, item.DatabaseUser));
                else if (!SqlServerIdentifierIsValid(item.DatabaseUser))
                    validationErrors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.UserName, item.DatabaseUser));
            }
            return validationErrors;
        }

        /// <summary>
        /// The pattern requires a first character that is a letter or underscore, followed by up to
        /// 127 letters, digits, @, $, # or _, so the whole name is at most 128 characters. For
        /// example, "_db1" passes, while "1db", "my-db" and "my db" fail.
        /// </summary>
        private static bool SqlServerIdentifierIsValid(string identifier)
        {
            // Valid Microsoft SQL identifier regex: https://learn.microsoft.com/en-us/sql/relational-databases/databases/database-identifiers
            var pattern = @"^[\p{L}_][\p{L}\p{N}@$#_]{0,127}$";
            var regex = new Regex(pattern);
            return regex.IsMatch(identifier);
        }

        /// <summary>
        /// A path counts as valid when Path.GetDirectoryName does not throw; its result is
        /// discarded. On success the out exception is null, so callers read its Message only on
        /// failure.
        /// </summary>
        internal static bool IsValidPath(string thePath, out Exception exception)
        {
            try
            {
                var removeTheResult = Path.GetDirectoryName(thePath);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }
    }
}
