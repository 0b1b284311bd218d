/*
 * Reads, checks, repairs and writes the service-level configuration rows that are named after
 * ParameterNamesService members. Each row carries text, date, long, double and boolean slots. Two
 * enum-keyed switches drive everything: IsValidServiceParameter judges a row and
 * GetDefaultServiceParameter builds a replacement. ValidateServiceParameters uses them to insert
 * missing rows and overwrite invalid ones in the database. GetServiceParameters reads every row,
 * swaps invalid ones for defaults in memory only, and maps them onto a WcfServiceParameters.
 * UpdateServiceParameters writes such an object back group by group through UpdateSingleParameter,
 * which throws on any value the validator rejects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database.DisplayClasses;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem;

namespace Database.Update
{
    /// <summary>
    /// Database access for service parameters, built on the lookup, list, add and update helpers
    /// and the connection inherited from AbstractParametersDb. Every enum member needs a case in
    /// GetServiceParameters, GetDefaultServiceParameter and IsValidServiceParameter, because each
    /// of the three throws NotImplementedException for a member it does not list.
    /// </summary>
    public class ServiceParametersDb : AbstractParametersDb
    {
        /// <summary>
        /// The connection goes to the base class. Its inherited mDbConnection is later handed to
        /// the UserDomainsDb instances created for authentication reads and writes.
        /// </summary>
        public ServiceParametersDb(DbConnection dbConnection) : base(dbConnection)
        {
        }
        
        /// <summary>
        /// Gets the service parameter by name.
        /// WARNING: This may return an invalid parameter
        /// </summary>
        public WcfParameter Get(ParameterNamesService paramName)
        {
            // The enum member's name is the row key, so renaming a member orphans its stored row.
            // Nothing is checked here; use GetValidParameter when a usable value is required.
            return GetByName(paramName.ToString());
        }

        private WcfParameter GetValidParameter(ParameterNamesService paramName)
        {
            // Invalid rows are replaced by their default only in the returned object. The stored
            // row is left unchanged until ValidateServiceParameters repairs it.
            return ValidateSingleParameter(Get(paramName), paramName);
        }

        private WcfParameter ValidateSingleParameter(WcfParameter parameter, ParameterNamesService parameterName)
        {
            // Validation also compares the row's name with the enum name, so a row stored under
            // another name is treated as invalid and replaced by the default.
            return !IsValidServiceParameter(parameterName, parameter)
                ? GetDefaultServiceParameter(parameterName)
                : parameter;
        }

        /// <summary>
        /// Current status of tracking bag auto-create
        /// </summary>
        public bool GetTrackingBagsAutoCreate()
        {
            // Calling .Value cannot meet a null here. A valid TrackingBagsAutoCreate row must have
            // a non-null boolean, and the fallback default sets it to true.
            return GetValidParameter(ParameterNamesService.TrackingBagsAutoCreate).ValueBoolean.Value;
        }
        
        /// <summary>
        /// Verifies that parameters exist in the database and are valid
        /// </summary>
        public bool ValidateServiceParameters()
        {
            // Becomes false only when an Add or Update reports failure. Rows that were invalid but
            // repaired successfully still leave it true.
            var allGood = true;

            // Starts with every enum name, and each matching row removes its name, so the names
            // left afterwards have no row. Example: enum names A, B, C and rows A, C, X leave
            // missing = [B]; row X is ignored because it matches nothing.
            var missingParameterNames = Enum.GetNames(typeof(ParameterNamesService)).ToList();
            //List of parameters that exist, but that need to be updated
            var needUpdatingList = new List<WcfParameter>();
            foreach (var serviceParameter in GetListOfAll())
            {
                // The match is an exact, case-sensitive string comparison. If two rows share a
                // name, the first removes the name and the second finds no match, so only the
                // first is validated or repaired.
                var matchingEnum = missingParameterNames.FirstOrDefault(p => { return p == serviceParameter.Name; });
                if (matchingEnum != null)
                {
                    missingParameterNames.Remove(matchingEnum);
                    // Enum.Parse cannot fail here because the string came from Enum.GetNames.
                    var parameter = (ParameterNamesService)Enum.Parse(typeof(ParameterNamesService), matchingEnum);
                    if (!IsValidServiceParameter(parameter, serviceParameter))
                        needUpdatingList.Add(serviceParameter);
                }
            }

            // Missing rows are inserted with their defaults before invalid rows are updated. Their
            // log lines are collected and written as a single entry.
            if (missingParameterNames.Count > 0)
            {
                var sb = new System.Text.StringBuilder();

                // The finally block writes whatever was collected even if
                // GetDefaultServiceParameter or Add throws partway through. The exception still
                // propagates, so the update pass below does not run.
                try
                {
                    foreach (var missingParameter in missingParameterNames)
                    {
                        // Failure of one insert does not stop the rest. Each missing name is
                        // attempted and logged separately.
                        var defaultService =
                            GetDefaultServiceParameter(
                                (ParameterNamesService)Enum.Parse(typeof(ParameterNamesService), missingParameter));
                        if (Add(defaultService))
                        {
                            sb.AppendLine("Added parameter to db: " + defaultService.LogInfo());
                        }
                        else
                        {
                            sb.AppendLine("ERROR: Failed to add parameter to db: " + defaultService.LogInfo());
                            allGood = false;
                        }
                    }
                }
                finally
                {
                    Log.Write(sb.ToString());
                }
            }

            // Rows collected earlier as invalid are overwritten with their defaults. Each outcome
            // is logged on its own, as a warning when it succeeds and an error when it fails.
            foreach (var invalidParameter in needUpdatingList)
            {
                var newValue =
                    GetDefaultServiceParameter(
                        (ParameterNamesService)Enum.Parse(typeof(ParameterNamesService), invalidParameter.Name));
                if (Update(newValue))
                {
                    Log.Write(Log.Type.Warning, "Updated invalid parameter {0} to default: {1}", invalidParameter.LogInfo(),
                        newValue.LogInfo());
                }
                else
                {
                    Log.Write(Log.Type.Error, "Failed to update invalid parameter {0} to default: {1}",
                        invalidParameter.LogInfo(), newValue.LogInfo());
                    allGood = false;
                }
            }

            return allGood;
        }

        public WcfServiceParameters GetServiceParameters()
        {
            // The sub-objects are created up front so the SMTP and device-service cases can assign
            // into them. Any setting with no stored row keeps the value a fresh object holds, and
            // AllValid is never lowered below.
            var r = new WcfServiceParameters
            {
                AllValid = true,
                SmtpParams = new SmtpParameters(),
                DeviceServiceParams = new DeviceServiceLockoutParameters(),
                AuthenticationParams = new AuthenticationParameters()
            };

            foreach (var serviceParameter in GetListOfAll())
            {
                ParameterNamesService matchingParameter;
                // TryParse skips rows whose names do not parse as ParameterNamesService members.
                if (Enum.TryParse(serviceParameter.Name, out matchingParameter))
                {
                    //Reset invalid params to their defaults
                    var p = ValidateSingleParameter(serviceParameter, matchingParameter);
                    switch (matchingParameter)
                    {
                        // The SMTP password is deliberately not copied into the result.
                        case ParameterNamesService.SmtpPassword:
                            break;
                        case ParameterNamesService.MaintenanceDateLockout:
                            r.MaintenanceDateLockout = p.ValueBoolean ?? false;
                            break;
                        case ParameterNamesService.AuthenticationMode:
                            // The validated row p is not used. GetAuthenticationParams re-reads
                            // the raw mode row and may also load user domains.
                            r.AuthenticationParams = GetAuthenticationParams();
                            break;
                        case ParameterNamesService.CardScannerConfig:
                            // The value is long?, taken from the validated or default parameter. A
                            // value not defined in CardScannerConfig falls back to
                            // CardScannerConfig.All, which is also the stored default.
                            var configNumber = p.ValueLong;
                            //Always default to Keyboard Emulation instead of Serial Port Master
                            if (Enum.IsDefined(typeof(CardScannerConfig), configNumber))
                                r.CardScannerConfig = (CardScannerConfig)configNumber.Value;
                            else
                                r.CardScannerConfig = CardScannerConfig.All;
                            break;
                        case ParameterNamesService.DeviceBanner:
                            r.DeviceBanner = p.ValueText;
                            // One row holds both the banner text and its font size. A null size
                            // falls back to the validator's default constant.
                            r.DeviceBannerFontSize = p.ValueLong ?? WcfServiceParametersValidator.DEVICE_BANNER_FONT_SIZE_DEFAULT;
                            break;
                        case ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds:
                            // A null delay falls back to the validator's default constant, whereas
                            // the stored default written by GetDefaultServiceParameter is 30.
                            r.DeviceBatteryControlShutdownDelaySeconds = p.ValueLong ?? WcfServiceParametersValidator.DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS;
                            break;
                        case ParameterNamesService.DeviceServiceAccess:
                            r.DeviceServiceParams.Access = p.ValueText;
                            break;
                        case ParameterNamesService.DeviceServiceLockoutAttempts:
                            // A null attempt count maps to 50 here, whereas the stored default
                            // written by GetDefaultServiceParameter is 30.
                            r.DeviceServiceParams.AllowedAttempts = p.ValueLong ?? 50;
                            break;
                        case ParameterNamesService.DeviceServiceLockoutDuration:
                            // A null duration maps to 50 here, whereas the stored default written
                            // by GetDefaultServiceParameter is 5.
                            r.DeviceServiceParams.LockoutDuration = p.ValueLong ?? 50;
                            break;
                        case ParameterNamesService.DeviceServiceLockoutEnabled:
                            r.DeviceServiceParams.Enabled = p.ValueBoolean ?? false;            
                            break;
                        case ParameterNamesService.IssuedToolsPastDueTimeLength:
                            r.IssuedToolsPastDueTimeLength = p.ValueLong ?? 0;
                            break;
                        case ParameterNamesService.SmtpFromAddress:
                            r.SmtpParams.FromAddress = p.ValueText;
                            break;
                        case ParameterNamesService.SmtpFromName:
                            r.SmtpParams.FromName = p.ValueText;
                            break;
                        case ParameterNamesService.SmtpHost:
                            // The SmtpHost row packs three settings: host name in the text slot,
                            // port in the long slot (0 when null) and the SSL flag in the boolean
                            // slot.
                            r.SmtpParams.HostName = p.ValueText;
                            r.SmtpParams.HostPort = p.ValueLong.GetValueOrDefault(0);
                            r.SmtpParams.UseSsl = p.ValueBoolean ?? false;
                            break;
                        case ParameterNamesService.SmtpUsername:
                            r.SmtpParams.UserName = p.ValueText;
                            break;
                        case ParameterNamesService.SystemFileUpdateDate:
                            // Validation requires a non-null date, and the default supplies a
                            // fixed one, so this is set whenever the row exists.
                            r.SystemFileUpdateDate = p.ValueDateTime;
                            break;
                        case ParameterNamesService.UserDefinedFieldTitleTool01:
                            r.UserDefinedFieldTitleTool01 = p.ValueText;
                            break;
                        case ParameterNamesService.UserDefinedFieldTitleTool02:
                            r.UserDefinedFieldTitleTool02 = p.ValueText;
                            break;
                        case ParameterNamesService.WebServiceCalibrationMapId:
                            // The map id rows accept any value, including null, so an unset id
                            // stays null in the result.
                            r.WebServiceCalibrationMapId = p.ValueLong;
                            break;
                        case ParameterNamesService.WebServiceInspectionMapId:
                            r.WebServiceInspectionMapId = p.ValueLong;
                            break;
                        case ParameterNamesService.WebServiceVerificationMapId:
                            r.WebServiceVerificationMapId = p.ValueLong;
                            break;
                        case ParameterNamesService.TrackingBagsAutoCreate:
                            // The nullable boolean is copied as is. After validation it is
                            // non-null, because the default is true.
                            r.TrackingBagsAutoCreate = p.ValueBoolean;
                            break;
                        case ParameterNamesService.ToolDisplayFormattingPrimary:
                            r.ToolDisplayFormattingPrimary = p.ValueText;
                            break;
                        case ParameterNamesService.ToolDisplayFormattingDetails:
                            r.ToolDisplayFormattingDetails = p.ValueText;
                            break;
                        case ParameterNamesService.BadgeScannerCustomFormatting:
                            // The format is re-read by GetBadgeScannerFormat, so the validated row
                            // p is not used and the stored values pass through unchecked.
                            r.BadgeScannerFormat = GetBadgeScannerFormat();
                            break;
                        // Kept for the verification sync only; WcfServiceParameters does not carry it.
                        case ParameterNamesService.ServiceVerificationSyncTransactionIdServiceLast:
                            break;

                        default:
                            // This throws for any enum member that has no case here. A new member
                            // therefore breaks the whole read until this switch is extended.
                            throw new NotImplementedException($"Service parameter {matchingParameter} not implemented");
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Updates all the service parameters in the database
        /// </summary>
        /// <param name="parameters">Wcf Service parameters to update</param>
        /// <param name="smtpPassword">Smtp Password to set. If this is null, it won't change the password in the Db</param>
        public bool UpdateServiceParameters(WcfServiceParameters parameters, string smtpPassword = null)
        {
            // Results are combined with &=, so one failed update does not stop the remaining
            // groups, and false means at least one Update reported failure. An invalid value
            // throws from UpdateSingleParameter instead, which abandons the rest after earlier
            // groups have been written.
            var r = true;

            #region Authentication

            // When AllValid is set, every group is written. Otherwise a null group or field means
            // "leave unchanged", which allows partial updates.
            if (parameters.AllValid || parameters.AuthenticationParams != null)
            {
                // The mode enum is stored as its integer value in the long slot.
                r &= UpdateSingleParameter(ParameterNamesService.AuthenticationMode, null, null, (int)parameters.AuthenticationParams.Mode);

                //Always update the user domains on base unless we're skipping the sub param
                if (parameters.AllValid || parameters.AuthenticationParams.UserDomains != null)
                {
                    // The domain list is replaced wholesale. With AllValid and a null list, an
                    // empty array is written, which clears all stored domains.
                    new UserDomainsDb(mDbConnection).UpdateToNewList(parameters.AuthenticationParams.UserDomains ?? new string[0]);
                }
            }

            #endregion

            #region DeviceBanner

            // Text and font size share one row and are written together. Supplying only one of
            // them also rewrites the other with whatever the object holds.
            if (parameters.AllValid || parameters.DeviceBanner != null || parameters.DeviceBannerFontSize != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.DeviceBanner, parameters.DeviceBanner, null, parameters.DeviceBannerFontSize, null);
            }

            #endregion

            #region DeviceBattery

            if (parameters.AllValid || parameters.DeviceBatteryControlShutdownDelaySeconds != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds, null, null, parameters.DeviceBatteryControlShutdownDelaySeconds.Value, null);
            }

            #endregion

            #region DeviceService

            // All four device-service rows are written together whenever the group is present.
            // Each goes through validation separately, so an out-of-range attempt count or
            // duration throws.
            if (parameters.AllValid || parameters.DeviceServiceParams != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.DeviceServiceAccess, parameters.DeviceServiceParams.Access);
                r &= UpdateSingleParameter(ParameterNamesService.DeviceServiceLockoutAttempts, null, null, parameters.DeviceServiceParams.AllowedAttempts);
                // Arguments are positional: text, date, long, double, boolean. This sets only the
                // boolean slot.
                r &= UpdateSingleParameter(ParameterNamesService.DeviceServiceLockoutEnabled, null, null, null, null, parameters.DeviceServiceParams.Enabled);
                r &= UpdateSingleParameter(ParameterNamesService.DeviceServiceLockoutDuration, null, null, parameters.DeviceServiceParams.LockoutDuration);
            }

            #endregion

            #region IssuedToolsPastDueTimeLength

            if (parameters.AllValid || parameters.IssuedToolsPastDueTimeLength != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.IssuedToolsPastDueTimeLength, null, null, parameters.IssuedToolsPastDueTimeLength);
            }

            #endregion

            #region MaintenanceLockout

            if (parameters.AllValid || parameters.MaintenanceDateLockout != null)
            {
                // The lockout flag goes into the boolean slot, the sixth argument.
                r &= UpdateSingleParameter(ParameterNamesService.MaintenanceDateLockout, null, null, null, null, parameters.MaintenanceDateLockout);
            }

            #endregion

            #region Smtp Settings

            if (parameters.AllValid || parameters.SmtpParams != null)
            {
                // Host name, port and SSL flag are written as one row, mirroring how
                // GetServiceParameters unpacks SmtpHost.
                r &= UpdateSingleParameter(ParameterNamesService.SmtpHost, parameters.SmtpParams.HostName, null, parameters.SmtpParams.HostPort, null, parameters.SmtpParams.UseSsl);
                r &= UpdateSingleParameter(ParameterNamesService.SmtpFromName, parameters.SmtpParams.FromName);
                r &= UpdateSingleParameter(ParameterNamesService.SmtpFromAddress, parameters.SmtpParams.FromAddress);
                // In a partial update, a null user name leaves the stored one untouched instead of
                // clearing it.
                if (parameters.AllValid || parameters.SmtpParams.UserName != null)
                    r &= UpdateSingleParameter(ParameterNamesService.SmtpUsername, parameters.SmtpParams.UserName);
                // The password is written only when passed explicitly, regardless of AllValid.
                // Null keeps the stored password, which GetServiceParameters never returns.
                if (smtpPassword != null)
                    r &= UpdateSingleParameter(ParameterNamesService.SmtpPassword, smtpPassword);
            }

            #endregion

            #region File Update Date

            if (parameters.AllValid || parameters.SystemFileUpdateDate != null)
            {
                // The date is the third positional argument and fills the date slot.
                r &= UpdateSingleParameter(ParameterNamesService.SystemFileUpdateDate, null, parameters.SystemFileUpdateDate.Value);
            }

            #endregion

            #region UDFTitles

            if (parameters.AllValid || parameters.UserDefinedFieldTitleTool01 != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.UserDefinedFieldTitleTool01, parameters.UserDefinedFieldTitleTool01);
            }
            if (parameters.AllValid || parameters.UserDefinedFieldTitleTool02 != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.UserDefinedFieldTitleTool02, parameters.UserDefinedFieldTitleTool02);
            }

            #endregion

            #region WebService

            if (parameters.AllValid || parameters.WebServiceCalibrationMapId != null)
            {
                // Map ids go into the long slot. Validation accepts any value, so null is stored
                // as null when AllValid is set.
                r &= UpdateSingleParameter(ParameterNamesService.WebServiceCalibrationMapId, null, null,
                    parameters.WebServiceCalibrationMapId);
            }

            if (parameters.AllValid || parameters.WebServiceInspectionMapId != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.WebServiceInspectionMapId, null, null,
                    parameters.WebServiceInspectionMapId);
            }

            if (parameters.AllValid || parameters.WebServiceVerificationMapId != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.WebServiceVerificationMapId, null, null,
                    parameters.WebServiceVerificationMapId);
            }

            #endregion

            #region TrackingBagsAutoCreate

            if (parameters.AllValid || parameters.TrackingBagsAutoCreate != null)
            {
                // The tracking flag fills the boolean slot. A null value with AllValid set fails
                // validation and throws.
                r &= UpdateSingleParameter(ParameterNamesService.TrackingBagsAutoCreate, null, null, null, null, parameters.TrackingBagsAutoCreate);
            }

            #endregion

            #region ToolDisplayFormatting

            if (parameters.AllValid || parameters.ToolDisplayFormattingPrimary != null)
            {
                // The formatting text must produce no errors from ToolDisplayFormatting.Validate,
                // or UpdateSingleParameter throws.
                r &= UpdateSingleParameter(ParameterNamesService.ToolDisplayFormattingPrimary, parameters.ToolDisplayFormattingPrimary);
            }

            if (parameters.AllValid || parameters.ToolDisplayFormattingDetails != null)
            {
                r &= UpdateSingleParameter(ParameterNamesService.ToolDisplayFormattingDetails, parameters.ToolDisplayFormattingDetails);
            }

            #endregion

            #region BadgeScannerFormat
            if (parameters.AllValid || parameters.BadgeScannerFormat != null)
            {
                // A null or inactive format clears the row by writing all slots as null. That
                // both-null form satisfies the badge-scanner validation rule.
                if (!(parameters.BadgeScannerFormat?.Active ?? false))
                {
                    r &= UpdateSingleParameter(ParameterNamesService.BadgeScannerCustomFormatting, null, null, null, null, null);
                    return r;
                }

                // An active format stores its timestamp in the date slot and UseStringFormatting
                // in the boolean slot. Validation accepts the row only when those two are both set
                // or both null.
                r &= UpdateSingleParameter(ParameterNamesService.BadgeScannerCustomFormatting, null,
                    parameters.BadgeScannerFormat.ConfigFileTimeStamp, null, null,
                    parameters.BadgeScannerFormat.UseStringFormatting);
            }

            #endregion

            return r;
        }

        /// <summary>
        /// Returns a valid default for a service parameter
        /// </summary>
        private WcfParameter GetDefaultServiceParameter(ParameterNamesService serviceParameter)
        {
            // Every slot starts null, and each case fills only the slots that setting uses. Any
            // member without a case throws.
            var r = new WcfParameter(serviceParameter, null, null, null, null, null);

            switch (serviceParameter)
            {
                case ParameterNamesService.MaintenanceDateLockout:
                    r.ValueBoolean = false;
                    break;
                case ParameterNamesService.AuthenticationMode:
                    // Enum settings are stored as their integer values in the long slot.
                    r.ValueLong = (int)AuthenticationMode.SelfContained;
                    break;
                case ParameterNamesService.CardScannerConfig:
                    r.ValueLong = (int)ToolControlSystem.Enums.CardScannerConfig.All;
                    break;
                case ParameterNamesService.DeviceBanner:
                    r.ValueText = null;
                    // The banner text stays null, while the font size takes the validator's
                    // default constant so the row passes ValidateDeviceBannerFontSize.
                    r.ValueLong = WcfServiceParametersValidator.DEVICE_BANNER_FONT_SIZE_DEFAULT;
                    break;
                case ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds:
                    r.ValueLong = 30;
                    break;
                case ParameterNamesService.DeviceServiceAccess:
                    r.ValueText = null;
                    break;
                case ParameterNamesService.DeviceServiceLockoutAttempts:
                    r.ValueLong = 30;
                    break;
                case ParameterNamesService.DeviceServiceLockoutDuration:
                    r.ValueLong = 5;
                    break;
                case ParameterNamesService.DeviceServiceLockoutEnabled:
                    r.ValueBoolean = false;
                    break;
                case ParameterNamesService.IssuedToolsPastDueTimeLength:
                    r.ValueLong = 0;
                    break;
                case ParameterNamesService.SmtpFromAddress:
                    r.ValueText = String.Empty;
                    break;
                case ParameterNamesService.SmtpFromName:
                    r.ValueText = String.Empty;
                    break;
                case ParameterNamesService.SmtpHost:
                    // Host name is empty, port null and SSL false, matching the three-slot layout
                    // read back in GetServiceParameters.
                    r.ValueText = String.Empty;
                    r.ValueLong = null;
                    r.ValueBoolean = false;
                    break;
                case ParameterNamesService.SmtpPassword:
                    r.ValueText = null;
                    break;
                case ParameterNamesService.SmtpUsername:
                    r.ValueText = null;
                    break;
                case ParameterNamesService.SystemFileUpdateDate:
                    // A fixed non-null date is required, because validation rejects a null date
                    // for this setting.
                    r.ValueDateTime = new DateTime(2000, 1, 1);
                    break;
                case ParameterNamesService.TrackingBagsAutoCreate:
                    // True is the only non-null default among the boolean settings shown, so
                    // tracking bags are auto-created unless changed.
                    r.ValueBoolean = true;
                    break;
                case ParameterNamesService.UserDefinedFieldTitleTool01:
                    r.ValueText = null;
                    break;
                case ParameterNamesService.UserDefinedFieldTitleTool02:
                    r.ValueText = null;
                    break;
                case ParameterNamesService.WebServiceCalibrationMapId:
                    r.ValueLong = null;
                    break;
                case ParameterNamesService.WebServiceInspectionMapId:
                    r.ValueLong = null;
                    break;
                case ParameterNamesService.WebServiceVerificationMapId:
                    r.ValueLong = null;
                    break;
                case ParameterNamesService.ToolDisplayFormattingPrimary:
                    // The formatting defaults come from ToolDisplayFormatting, the same source
                    // used as the fallback in GetToolDisplayFormatting.
                    r.ValueText = ToolDisplayFormatting.GetPrimaryFormattingDefault();
                    break;
                case ParameterNamesService.ToolDisplayFormattingDetails:
                    r.ValueText = ToolDisplayFormatting.GetDetailsFormattingDefault();
                    break;
                case ParameterNamesService.BadgeScannerCustomFormatting:
                    // All slots are null, which is the "inactive" form accepted by the
                    // badge-scanner validation rule.
                    r.ValueText = null;
                    r.ValueLong = null;
                    r.ValueDateTime = null;
                    r.ValueBoolean = null;
                    break;
                case ParameterNamesService.ServiceVerificationSyncTransactionIdServiceLast:
                    // The stored value must be non-null to pass validation, so the default is 0.
                    r.ValueLong = 0;
                    break;
                default:
                    throw new NotImplementedException($"Value {serviceParameter} not implemented");
            }

            return r;
        }


        private bool IsValidServiceParameter(ParameterNamesService paramName, WcfParameter parameter)
        {
            // A parameter whose name differs from the enum's name is invalid whatever its values
            // are.
            if (paramName.ToString() != parameter.Name)
                return false;

            switch (paramName)
            {
                //Normal validation
                case ParameterNamesService.MaintenanceDateLockout:
                    return parameter.ValueBoolean != null;
                case ParameterNamesService.AuthenticationMode:
                    return parameter.ValueLong != null &&
                           Enum.IsDefined(typeof(AuthenticationMode), parameter.ValueLong.Value);
                case ParameterNamesService.CardScannerConfig:
                    return parameter.ValueLong != null &&
                           Enum.IsDefined(typeof(CardScannerConfig), parameter.ValueLong.Value);
                case ParameterNamesService.DeviceBanner:
                    // Only the font size in the long slot is checked. The banner text may be
                    // anything, including null.
                    return WcfServiceParametersValidator.ValidateDeviceBannerFontSize(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceBatteryControlShutdownDelaySeconds:
                    return WcfServiceParametersValidator.ValidateDeviceBatteryControlShutdownDelay(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceServiceAccess:
                    return true;
                case ParameterNamesService.DeviceServiceLockoutAttempts:
                    return DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutAttempts(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceServiceLockoutDuration:
                    return DeviceServiceLockoutParametersValidator.ValidateDeviceServiceLockoutDuration(parameter.ValueLong, out _);
                case ParameterNamesService.DeviceServiceLockoutEnabled:
                    return parameter.ValueBoolean != null;
                case ParameterNamesService.IssuedToolsPastDueTimeLength:
                    return WcfServiceParametersValidator.ValidateIssuedToolsPastDueTimeLength(parameter.ValueLong, out _);
                case ParameterNamesService.SmtpFromAddress:
                case ParameterNamesService.SmtpFromName:
                case ParameterNamesService.SmtpHost:
                case ParameterNamesService.SmtpUsername:
                case ParameterNamesService.SmtpPassword:
                    // The SMTP rows accept any value, including nulls and empty strings.
                    return true;
                case ParameterNamesService.SystemFileUpdateDate:
                    return parameter.ValueDateTime != null;
                case ParameterNamesService.TrackingBagsAutoCreate:
                    return parameter.ValueBoolean != null;
                case ParameterNamesService.UserDefinedFieldTitleTool01:
                    return true;
                case ParameterNamesService.UserDefinedFieldTitleTool02:
                    return true;
                case ParameterNamesService.WebServiceCalibrationMapId:
                    return true;
                case ParameterNamesService.WebServiceInspectionMapId:
                    return true;
                case ParameterNamesService.WebServiceVerificationMapId:
                    return true;
                case ParameterNamesService.ToolDisplayFormattingPrimary:
                case ParameterNamesService.ToolDisplayFormattingDetails:
                    // The text is valid when ToolDisplayFormatting.Validate returns an empty error
                    // list.
                    return ToolDisplayFormatting.Validate(parameter.ValueText).Count == 0;
                case ParameterNamesService.BadgeScannerCustomFormatting:
                    // The date and boolean must be both set (an active format) or both null
                    // (inactive). Exactly one set is rejected.
                    return (parameter.ValueDateTime != null && parameter.ValueBoolean != null) ||
                           (parameter.ValueDateTime == null && parameter.ValueBoolean == null);
                case ParameterNamesService.ServiceVerificationSyncTransactionIdServiceLast:
                    // The value is valid only when the long slot holds a value.
                    return parameter.ValueLong.HasValue;

                default:
                    throw new NotImplementedException($"Service parameter {paramName} not implemented");
            }
        }

        /// <summary>
        /// Reads the mode row directly, without default substitution. An undefined value falls back
        /// to the enum's default and is logged. User domains are loaded only when the mode is not
        /// SelfContained.
        /// </summary>
        public AuthenticationParameters GetAuthenticationParams()
        {
            var authParams = new AuthenticationParameters();

            //Get sub-parameters depending on the mode enum
            var authMode = GetByName(ParameterNamesService.AuthenticationMode.ToString());
            // This is the raw stored value, with no default substitution. An undefined value is
            // logged and replaced only in the returned object.
            if (Enum.IsDefined(typeof(AuthenticationMode), authMode.ValueLong))
            {
                authParams.Mode = (AuthenticationMode)authMode.ValueLong.Value;
            }
            else
            {
                Log.Write(Log.Type.Error, $"Param value {authMode.ValueLong} is not a valid authentication mode, using default instead");
                // This uses the enum's zero value, not the default that GetDefaultServiceParameter
                // writes.
                authParams.Mode = default(AuthenticationMode);
            }

            // User domains are read only for modes other than SelfContained. Otherwise UserDomains
            // keeps whatever a new AuthenticationParameters holds.
            if (authParams.Mode != AuthenticationMode.SelfContained)
            {
                authParams.UserDomains = new UserDomainsDb(mDbConnection).GetListOfAll().ToArray();
            }

            return authParams;
        }

        public WcfBadgeScannerFormat GetBadgeScannerFormat()
        {
            // The row is read as stored and not checked against the both-or-neither rule.
            var bsf = GetByName(ParameterNamesService.BadgeScannerCustomFormatting.ToString());

            return new WcfBadgeScannerFormat(bsf.ValueDateTime, bsf.ValueBoolean);
        }

        public string[] GetUserDefinedFieldTitles()
        {
            // The order is fixed: index 0 is tool field 01 and index 1 is tool field 02. A missing
            // row gives null at its position.
            return new[]
            {
                GetByName(ParameterNamesService.UserDefinedFieldTitleTool01.ToString())?.ValueText,
                GetByName(ParameterNamesService.UserDefinedFieldTitleTool02.ToString())?.ValueText,
            };
        }

        public (string primaryFormatting, string detailsFormatting) GetToolDisplayFormatting()
        {
            // A missing row or null text falls back to the ToolDisplayFormatting defaults. Stored
            // text is returned without running Validate.
            return (GetByName(ParameterNamesService.ToolDisplayFormattingPrimary.ToString())?.ValueText ?? ToolDisplayFormatting.GetPrimaryFormattingDefault(), GetByName(ParameterNamesService.ToolDisplayFormattingDetails.ToString())?.ValueText ?? ToolDisplayFormatting.GetDetailsFormattingDefault());
        }

        public int GetIssuedToolPastDueMinutes()
        {
            // A missing row or null value gives 0, which is also the stored default for this
            // setting.
            return GetByName(ParameterNamesService.IssuedToolsPastDueTimeLength.ToString())?.ValueLong ?? 0;
        }

        /// <summary>
        /// Validates the raw values and updates the parameter. Returns false when no row of this
        /// name was updated.
        /// </summary>
        public bool UpdateSingleParameter(ParameterNamesService paramName, string valueText = null, DateTime? valueDateTime = null, int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null)
        {
            // All six slots are taken from the arguments, so slots left out are written as null,
            // not preserved. Callers must pass every slot the setting uses.
            var wcfParameter = new WcfParameter(paramName, valueText, valueDateTime, valueLong, valueDouble, valueBoolean);

            if (IsValidServiceParameter(paramName, wcfParameter))
                return Update(wcfParameter);
            else
            {
                Log.Write(Log.Type.Error, $"{paramName}: {wcfParameter.LogInfo()}");
                // The rejected value is logged before throwing. UpdateServiceParameters does not
                // catch this, so the exception ends the whole batch.
                throw new ArgumentException("Invalid service parameter");
            }
        }
    }
}
