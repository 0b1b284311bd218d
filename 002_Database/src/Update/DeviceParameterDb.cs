/*
 * Keeps a fixed set of device settings, one per ParameterNamesDevice member, as named parameter
 * rows, and makes sure each row exists and holds a usable value. Three switches work together:
 * IsValidDeviceParameter states the rule for each setting, GetDefaultDeviceParameter supplies a
 * value that meets that rule, and GetDeviceParameters maps each row onto a WcfDeviceParameters
 * field, using the default when a row breaks its rule. ValidateDeviceParameters repairs the stored
 * rows by adding missing names and overwriting invalid ones with defaults, then validates the
 * service parameters as well. Single writes go through UpdateSingleParameter, which checks the
 * rule first and, for backed-up settings, queues a pending Parameters update for the device's
 * location. The extension methods write the three service connection rows through it.
 */
using Common;
using Database.Getters;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    /// <summary>
    /// Rows are matched by the enum member's ToString(). If a member is renamed, its old row is no
    /// longer found, and ValidateDeviceParameters adds a fresh default under the new name while
    /// leaving the old row untouched. A member added to ParameterNamesDevice needs a case in all
    /// three switches below; without one, validation, defaults or reading throws
    /// NotImplementedException.
    /// </summary>
    public class DeviceParametersDb : AbstractParametersDb, IDbUpdaterBulk<WcfParameter>
    {
        /// <summary>
        /// Inclusive bounds for RfidReadTimeMilliSecs, checked in IsValidDeviceParameter. A stored
        /// 25000 is out of range, so reads return the 8000 default instead.
        /// </summary>
        public const int RFID_READ_TIME_MILLISECS_MAX_VALUE = 20000;
        public const int RFID_READ_TIME_MILLISECS_MIN_VALUE = 6000;
        public const int RFID_READ_TIME_MILLISECS_DEFAULT_VALUE = 8000;

        /// <summary>
        /// Inclusive bounds shared by LockDelayCount and UnlockDelayCount. A stored 50 fails the
        /// check and reads back as 5000.
        /// </summary>
        public const int LOCK_DELAY_COUNT_MAX_VALUE = 32767;
        public const int LOCK_DELAY_COUNT_MIN_VALUE = 100;
        public const int LOCK_DELAY_COUNT_DEFAULT_VALUE = 5000;
        public DeviceParametersDb(DbConnection dbConnection) : base(dbConnection)
        {

        }

        /// <summary>
        /// Returns the stored row as it is, or whatever GetByName gives for a missing name. Unlike
        /// GetDeviceParameters, it neither validates the row nor substitutes a default.
        /// </summary>
        public WcfParameter Get(ParameterNamesDevice paramName)
        {
           return GetByName(paramName.ToString());
        }


        /// <summary>
        /// Upsert by name: each parameter is looked up first, inserted when no row has its name,
        /// and overwritten otherwise.
        /// </summary>
        public void Add(List<WcfParameter> parameters)
        {
            parameters.ForEach(p =>
            {
                WcfParameter existingParam = GetByName(p.Name);

                if(existingParam == null)
                {
                    Add(p);
                }
                else
                {
                    Update(p); 
                }

            });
        }

        /// <summary>
        /// Repairs the stored device rows and reports whether every repair succeeded. Returns false
        /// when any default insert, any default overwrite or the service parameter validation
        /// fails. Invalid stored values are replaced, not kept.
        /// </summary>
        public bool ValidateDeviceParameters()
        {
            bool addFailure = false;

            // Starts as every enum name. Names matched by a stored row are removed below, so
            // whatever is left afterwards is exactly the set of names with no row.
            var localParamNames = Enum.GetNames(typeof(ParameterNamesDevice)).ToList();

            var invalidParamsInDb = new List<WcfParameter>();

            var dbParams = GetListOfAll();

            foreach (var dbParam in dbParams)
            {
                // Exact, case-sensitive match. Rows whose names are not enum members are skipped
                // and left in the table unchanged.
                var paramName = localParamNames.FirstOrDefault(p => p == dbParam.Name);

                if (paramName == null)
                {
                    continue;
                }
                else
                {
                    // Because the name is removed, a second row with the same name finds no match
                    // and is skipped, so only the first such row is checked.
                    localParamNames.Remove(paramName);
                }

                // paramName came from Enum.GetNames, so this parse cannot fail.
                ParameterNamesDevice paramEnum = (ParameterNamesDevice)Enum.Parse(typeof(ParameterNamesDevice), paramName );

                if (!IsValidDeviceParameter(paramEnum, dbParam))
                {
                    invalidParamsInDb.Add(dbParam);
                }
            }

            //Add missing param names with default values
            if (localParamNames.Count > 0)
            {
                // Messages for all inserts are collected and written as one log entry. The finally
                // block writes whatever was gathered even if a default lookup or insert throws
                // partway through the loop.
                var sb = new StringBuilder();

                try
                {
                    foreach (var paramName in localParamNames)
                    {
                        var defaultParam = GetDefaultDeviceParameter((ParameterNamesDevice)Enum.Parse(typeof(ParameterNamesDevice), paramName));

                        if (Add(defaultParam))
                        {
                            sb.AppendLine("Added parameter to db: " + defaultParam.LogInfo());
                        }
                        else
                        {
                            sb.AppendLine("ERROR: Failed to add parameter to db: " + defaultParam.LogInfo());
                            addFailure = true;
                        }

                    }
                }
                finally
                {
                    Log.Write(sb.ToString());
                }
                
            }

            //Update invalid params with defaults
            foreach(var param in invalidParamsInDb)
            {
                // Only rows whose names matched an enum member reach invalidParamsInDb, so this
                // parse succeeds.
                var defaultParam = GetDefaultDeviceParameter((ParameterNamesDevice)Enum.Parse(typeof(ParameterNamesDevice), param.Name));

                // Overwrites the whole row with the default, discarding the invalid stored value.
                var updated = Update(defaultParam);

                if (updated)
                {
                    Log.Write(Log.Type.Information, string.Format("Updated invalid parameter {0} to default: {1}", param.LogInfo(), defaultParam.LogInfo()));
                }
                else
                {
                    Log.Write(Log.Type.Error, string.Format("Failed to update invalid parameter {0} to default: {1}", param.LogInfo(), defaultParam.LogInfo()));
                    addFailure = true;
                }
            }

            // The |= operator evaluates its right side even when addFailure is already true.
            // Service parameters are therefore validated every time, and a failure on either side
            // sticks.
            addFailure |= !new ServiceParametersDb(mDbConnection).ValidateServiceParameters();

            return !addFailure;
        }

        /// <summary>
        /// Builds the in-memory view from the stored rows without writing anything. Invalid rows
        /// are replaced by defaults only in the returned object, and names with no row leave their
        /// fields as the initializer above set them.
        /// </summary>
        public WcfDeviceParameters GetDeviceParameters()
        {
            var returnParams = new WcfDeviceParameters
            {
                ServiceParameters = new ServiceParametersDb(mDbConnection).GetServiceParameters()
            };

            var dbParams = GetListOfAll();

            foreach (var dbParam in dbParams)
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings. A row
                // named "3" can parse to a member, but its name then differs from that member's
                // ToString(), so IsValidDeviceParameter rejects it and the default is used.
                if (!Enum.TryParse(dbParam.Name, out ParameterNamesDevice paramName))
                {
                    continue;
                }

                WcfParameter paramToUse;

                // Substituting the default here keeps the .Value reads below from throwing. Every
                // case that reads .Value has a validity rule requiring that value to be present,
                // and its default supplies it.
                if (!IsValidDeviceParameter(paramName, dbParam))
                {
                    paramToUse = GetDefaultDeviceParameter(paramName);
                }
                else
                {
                    paramToUse = dbParam;
                }

                switch (paramName)
                {
                    case ParameterNamesDevice.CameraRgbLock:
                        returnParams.CameraRgbLock = paramToUse.ValueBoolean.GetValueOrDefault();
                        break;
                    case ParameterNamesDevice.DeviceIsLocked:
                        returnParams.Locked = paramToUse.ValueBoolean.Value;
                        break;
                    // One row feeds three fields: the flag, the logged-in employee id from
                    // ValueLong (which may be null), and the heartbeat time, whose presence the
                    // validity rule guarantees.
                    case ParameterNamesDevice.ProperShutdown:
                        returnParams.ProperShutdown = paramToUse.ValueBoolean.Value;
                        returnParams.LoggedInEmployeeId = paramToUse.ValueLong;
                        returnParams.HeartbeatTime = paramToUse.ValueDateTime.Value;
                        break;
                    case ParameterNamesDevice.ServiceConnection:
                        returnParams.ServiceConnectionParams.ComputerName = paramToUse.ValueText;
                        // Port and UseHttps share the ServiceConnection row. A cleared row has
                        // no port or HTTPS flag, so they read as 0 and false.
                        returnParams.ServiceConnectionParams.Port = paramToUse.ValueLong.GetValueOrDefault();
                        returnParams.ServiceConnectionParams.UseHttps = paramToUse.ValueBoolean.GetValueOrDefault();
                        break;

                    case ParameterNamesDevice.HttpsServicePathOverride:
                        returnParams.ServiceConnectionParams.HttpsServicePath = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.HttpsStreamingPathOverride:
                        returnParams.ServiceConnectionParams.HttpsStreamingPath = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.FileSyncTimeStamp:
                        returnParams.FileSyncTimeStamp = paramToUse.ValueDateTime;
                        break;

                    case ParameterNamesDevice.HardwareConfig:
                        // The value was already checked with Enum.IsDefined, so only named
                        // DeviceHardwareTypes values reach this cast.
                        returnParams.HardwareConfig = (DeviceHardwareTypes)paramToUse.ValueLong.Value;
                        break;

                    case ParameterNamesDevice.LastEmployeeAccessName:
                        returnParams.LastEmployeeAccessName = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.LockDelayCount:
                        returnParams.LockDelayCount = paramToUse.ValueLong.Value;
                        break;

                    case ParameterNamesDevice.RechargeableHardwareConfig:
                        returnParams.RechargeableHardwareConfig = (BatteryControlConfig)paramToUse.ValueLong.Value;
                        break;

                    case ParameterNamesDevice.ResumeJoinServiceToken:
                        // ValueLong of this row carries the credential type, 0 or 1 when present.
                        // Per the validity rule, a null type always comes with a null token.
                        returnParams.ResumeJoinServiceCredentialType = paramToUse.ValueLong;
                        returnParams.ResumeJoinServiceToken = paramToUse.ValueText;
                        break;
                    case ParameterNamesDevice.ResumeJoinServiceToken2:
                        returnParams.ResumeJoinServiceToken2 = paramToUse.ValueText;
                        break;
                    case ParameterNamesDevice.RfidDiagnosticTag:
                        returnParams.RfidDiagnosticTag = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.SerialNumber:
                        returnParams.SerialNumber = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                        returnParams.ServiceLockoutFailedAttempts = paramToUse.ValueLong.GetValueOrDefault();
                        break;

                    case ParameterNamesDevice.UnlockDelayCount:
                        returnParams.UnlockDelayCount = paramToUse.ValueLong.Value;
                        break;

                    case ParameterNamesDevice.PrinterLabel:
                        // A printer is set only when an id is stored; with no id the field keeps
                        // its initial value. When an id is present, the rule guarantees a
                        // non-empty name.
                        if(paramToUse.ValueLong.HasValue)
                            returnParams.PrinterLabel = new NameId(paramToUse.ValueLong.Value, paramToUse.ValueText);
                        break;

                    case ParameterNamesDevice.PrinterReceipt:
                        if (paramToUse.ValueLong.HasValue)
                            returnParams.PrinterReceipt = new NameId(paramToUse.ValueLong.Value, paramToUse.ValueText);
                        break;

                    case ParameterNamesDevice.RfidReadTimeMilliSecs:
                        returnParams.RfidReadTimeMilliSecs = paramToUse.ValueLong.Value;
                        break;

                    case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                        returnParams.SecondaryBadgeReaderDeviceID = paramToUse.ValueLong;
                        break;


                    case ParameterNamesDevice.RfidReaderConfig:
                        returnParams.RfidReaderConfig = paramToUse.ValueText;
                        break;

                    case ParameterNamesDevice.InitialServiceConnectionCompleted:
                        returnParams.InitialServiceConnectionCompleted = paramToUse.ValueBoolean.Value;
                        break;

                    case ParameterNamesDevice.SecurityCamerasEnabled:
                        returnParams.SecurityCamerasEnabled = paramToUse.ValueBoolean.Value;
                        break;

                    case ParameterNamesDevice.DTS:
                        returnParams.DeviceTokenString = paramToUse.ValueText;
                        break;
                    case ParameterNamesDevice.HasLockerHub:
                        returnParams.HasLockerHub = paramToUse.ValueBoolean.GetValueOrDefault();
                        break;
                    case ParameterNamesDevice.MacAddresses:
                        returnParams.MacAddresses = paramToUse.ValueText;
                        break;
                    case ParameterNamesDevice.ForceWindowsPiNetworkSetup:
                        returnParams.ForceWindowsPiNetworkSetup = paramToUse.ValueBoolean.GetValueOrDefault();
                        break;

                    default:
                        // Reached for any member without a case here, once a row with its name
                        // exists. Every read then throws until the member is mapped.
                        throw new NotImplementedException(string.Format("Device parameter {0} not implemented", paramName));
                }
            }
            return returnParams;

        }

        /// <summary>
        /// Writes one row after validating it; nothing is written when the value breaks the rule.
        /// With useDefault, the other arguments are ignored and the setting's default is stored.
        /// Example: LockDelayCount with valueLong 50 fails the 100 to 32767 check, is logged and
        /// throws ArgumentException. With valueLong 6000 it is written and, if the setting is
        /// backed up, a pending update is queued.
        /// </summary>
        public void UpdateSingleParameter(ParameterNamesDevice paramName, string valueText = null, DateTime? valueDateTime = default(DateTime?), int? valueLong = null, double? valueDouble = null, bool? valueBoolean = null, bool useDefault = false)
        {
            var parameterToUpdateWith = useDefault ? GetDefaultDeviceParameter(paramName) : new WcfParameter( paramName, valueText, valueDateTime, valueLong, valueDouble, valueBoolean);

            if(IsValidDeviceParameter(paramName, parameterToUpdateWith))
            {
                // A false result from Update is logged and turned into an exception, so callers
                // never continue past an unsaved value.
                if (!Update(parameterToUpdateWith))
                {
                    Log.Write(Log.Type.Error, string.Format("Failed to update device parameter {0}: {1}", paramName, parameterToUpdateWith.LogInfo()));
                    throw new InvalidOperationException("Failed to update device parameter");
                }

                // Runs only after a successful write. A parameter that is not backed up is stored locally
                // but never queued for the server.
                AddPendingUpdate(paramName);
            }
            else
            {
                Log.Write(Log.Type.Error, string.Format("{0}: {1}", paramName, parameterToUpdateWith.LogInfo()));
                throw new ArgumentException("Invalid device parameter");
            }
        }

        /// <summary>
        /// Keeps the backed-up check in one place, so UpdateSingleParameter can call it for every
        /// setting.
        /// </summary>
        void AddPendingUpdate(ParameterNamesDevice paramName)
        {
            if(paramName.IsBackedUp())
            {
                AddPendingUpdate();
            }
        }

        /// <summary>
        /// Records a Parameters pending update, stamped with the current UTC time, through
        /// PendingUpdateDb.UpdateForDevice.
        /// </summary>
        public void AddPendingUpdate()
        {

            // The device record is looked up on each call, so the update is filed under the
            // device's inventory location as stored at that moment.
            var device = new WcfDeviceGetter(mDbConnection, null, null).GetForCurrentDevice();

            int inventoryLocationId = device.InventoryLocationId;

            PendingUpdateDb pendUpdate = new PendingUpdateDb(mDbConnection);
            pendUpdate.UpdateForDevice(new WcfPendingUpdate { UpdateType = PendingUpdateTypes.Parameters, TimeUpdated = DateTime.UtcNow, LocationId = inventoryLocationId  });
        }

        /// <summary>
        /// The row's name must equal the member's ToString() before any value is checked. Settings
        /// that return true accept any content, including all-null values.
        /// </summary>
        bool IsValidDeviceParameter(ParameterNamesDevice paramName, WcfParameter parameter)
        {
            if (paramName.ToString() != parameter.Name)
            {
                return false;
            }
            switch (paramName)
            {
                case ParameterNamesDevice.CameraRgbLock:
                    return parameter.ValueBoolean.HasValue;
                case ParameterNamesDevice.DeviceIsLocked:
                    return parameter.ValueBoolean.HasValue;
                case ParameterNamesDevice.ProperShutdown:
                    return parameter.ValueBoolean.HasValue && parameter.ValueDateTime.HasValue;
                case ParameterNamesDevice.ServiceConnection:
                    return true;

                case ParameterNamesDevice.HttpsServicePathOverride:
                case ParameterNamesDevice.HttpsStreamingPathOverride:
                    return true;

                case ParameterNamesDevice.FileSyncTimeStamp:
                    return true;

                case ParameterNamesDevice.HardwareConfig:
                    // Only values defined in DeviceHardwareTypes pass. An undefined number falls
                    // back to the default on read and is overwritten during validation.
                    return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(DeviceHardwareTypes),parameter.ValueLong.Value);

                case ParameterNamesDevice.LastEmployeeAccessName:
                    return true;

                case ParameterNamesDevice.LockDelayCount:
                    return parameter.ValueLong.HasValue && parameter.ValueLong.Value >= LOCK_DELAY_COUNT_MIN_VALUE && parameter.ValueLong.Value <= LOCK_DELAY_COUNT_MAX_VALUE;

                case ParameterNamesDevice.RechargeableHardwareConfig:
                    return parameter.ValueLong.HasValue && Enum.IsDefined(typeof(BatteryControlConfig), parameter.ValueLong.Value);

                case ParameterNamesDevice.ResumeJoinServiceToken:
                    // A credential type, when present, must be 0 or 1 and come with a non-blank
                    // token; with no type, the token must be null. Examples: type 1 with token ""
                    // fails, no type with token "abc" fails, and both null passes.
                    if(parameter.ValueLong.HasValue)
                    {
                        return parameter.ValueLong.Value >= 0 && parameter.ValueLong.Value <= 1 && !string.IsNullOrWhiteSpace(parameter.ValueText);
                    }
                    else
                    {
                        return parameter.ValueText == null;
                    }

                case ParameterNamesDevice.ResumeJoinServiceToken2:
                case ParameterNamesDevice.RfidDiagnosticTag:
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:

                    return true;

                case ParameterNamesDevice.UnlockDelayCount:
                    return parameter.ValueLong.HasValue && parameter.ValueLong.Value >= LOCK_DELAY_COUNT_MIN_VALUE && parameter.ValueLong.Value <= LOCK_DELAY_COUNT_MAX_VALUE;

                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                    // A stored id requires a non-empty name. A row with no id passes whatever its
                    // text.
                    return !parameter.ValueLong.HasValue || !string.IsNullOrEmpty(parameter.ValueText);

                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                    return parameter.ValueLong.HasValue && parameter.ValueLong.Value >= RFID_READ_TIME_MILLISECS_MIN_VALUE && parameter.ValueLong.Value <= RFID_READ_TIME_MILLISECS_MAX_VALUE;

                case ParameterNamesDevice.RfidReaderConfig:
                    return true;

                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                    return parameter.ValueBoolean.HasValue;

                case ParameterNamesDevice.SecurityCamerasEnabled:
                    return parameter.ValueBoolean.HasValue;

                case ParameterNamesDevice.DTS:
                    return true;

                case ParameterNamesDevice.HasLockerHub:
                    return parameter.ValueBoolean.HasValue;
                case ParameterNamesDevice.MacAddresses:
                    return true;
                case ParameterNamesDevice.ForceWindowsPiNetworkSetup:
                    return true;

                default:
                    throw new NotImplementedException(string.Format("Device parameter {0} not implemented", paramName));
            }
        }

        /// <summary>
        /// The value fields set for each setting satisfy the matching rule in
        /// IsValidDeviceParameter, which is what lets reads and repairs fall back to them. Fields
        /// not set in a case keep whatever the WcfParameter constructor leaves.
        /// </summary>
        WcfParameter GetDefaultDeviceParameter(ParameterNamesDevice deviceParameter)
        {
            var returnParam = new WcfParameter(deviceParameter);

            switch (deviceParameter)
            {
                case ParameterNamesDevice.CameraRgbLock:
                    returnParam.ValueBoolean = false;
                    break;
                case ParameterNamesDevice.DeviceIsLocked:
                    returnParam.ValueBoolean = true;
                    break;
                case ParameterNamesDevice.ProperShutdown:
                    returnParam.ValueBoolean = true;
                    // The timestamp is taken at each call, so two defaults built moments apart
                    // differ, and a repaired row carries the time of the repair.
                    returnParam.ValueDateTime = DateTime.UtcNow;
                    returnParam.ValueLong = null;
                    break;
                // Gives a row with no host, port or HTTPS flag: the same shape
                // ServiceConnectionParametersClear writes when no port is passed.
                case ParameterNamesDevice.ServiceConnection:
                    returnParam.ValueBoolean = false;
                    returnParam.ValueText = null;
                    returnParam.ValueLong = null;
                    break;

                case ParameterNamesDevice.HttpsStreamingPathOverride:
                case ParameterNamesDevice.HttpsServicePathOverride:
                    returnParam.ValueText = null;
                    break;

                case ParameterNamesDevice.FileSyncTimeStamp:
                    returnParam.ValueDateTime = null;
                    break;

                case ParameterNamesDevice.HardwareConfig:
                    // A missing or unknown hardware configuration falls back to Unrecognized.
                    returnParam.ValueLong = (int)DeviceHardwareTypes.Unrecognized;
                    break;
                case ParameterNamesDevice.LockDelayCount:
                    returnParam.ValueLong = LOCK_DELAY_COUNT_DEFAULT_VALUE;
                    break;
                case ParameterNamesDevice.RechargeableHardwareConfig:
                    returnParam.ValueLong = (int)BatteryControlConfig.NoBatteriesOrUPS;
                    break;
                case ParameterNamesDevice.ResumeJoinServiceToken:
                    returnParam.ValueText = null;
                    returnParam.ValueLong = null;
                    break;
                case ParameterNamesDevice.ResumeJoinServiceToken2:
                    returnParam.ValueText = null;
                    break;
                case ParameterNamesDevice.LastEmployeeAccessName:
                    // Empty string rather than null, unlike the other text defaults here.
                    returnParam.ValueText = string.Empty;
                    break;
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                    returnParam.ValueLong = 0;
                    break;
                case ParameterNamesDevice.UnlockDelayCount:
                    returnParam.ValueLong = LOCK_DELAY_COUNT_DEFAULT_VALUE;
                    break;
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                    returnParam.ValueLong = null;
                    break;
                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                    returnParam.ValueLong = RFID_READ_TIME_MILLISECS_DEFAULT_VALUE;
                    break;
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                    returnParam.ValueLong = null;
                    break;
                case ParameterNamesDevice.RfidReaderConfig:
                    returnParam.ValueText = null;
                    break;
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                    returnParam.ValueBoolean = true;
                    break;
                case ParameterNamesDevice.SecurityCamerasEnabled:
                    returnParam.ValueBoolean = true;
                    break;
                case ParameterNamesDevice.DTS:
                    returnParam.ValueText = null;
                    break;
                case ParameterNamesDevice.HasLockerHub:
                    returnParam.ValueBoolean = false;
                    break;
                case ParameterNamesDevice.MacAddresses:
                    returnParam.ValueText = null;
                    break;
                case ParameterNamesDevice.ForceWindowsPiNetworkSetup:
                    returnParam.ValueBoolean = false;
                    break;
                // Both settings accept any content, so their default is the bare constructed
                // parameter with no value set.
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.RfidDiagnosticTag:
                    break;
                default:
                    throw new NotImplementedException(string.Format("Device parameter {0} not implemented", deviceParameter));
            }

            return returnParam;
        }
    }

    /// <summary>
    /// Writes the three rows that make up a service connection, in order, each through
    /// UpdateSingleParameter. The writes are separate: if one throws, the rows before it stay
    /// written and the rest are not attempted. Each backed-up row queues its own pending update.
    /// </summary>
    public static class DeviceServiceConnectionParametersExtensions
    {
        /// <summary>
        /// Clears the host, the HTTPS flag and both path overrides. Only the port can stay
        /// non-null, through clearedPortValue, and GetDeviceParameters then reads it back as the
        /// port.
        /// </summary>
        public static void ServiceConnectionParametersClear(this DeviceParametersDb paramsDb, int? clearedPortValue = null)
        {
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, null, null, clearedPortValue, null, null);
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.HttpsServicePathOverride, null, null, null, null, null);
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.HttpsStreamingPathOverride, null, null, null, null, null);
        }

        /// <summary>
        /// Mirrors the ServiceConnection and path-override mapping in GetDeviceParameters, so
        /// stored values read back into the same ServiceConnectionParameters fields.
        /// </summary>
        public static void ServiceConnectionParametersStore(this DeviceParametersDb paramsDb, ServiceConnectionParameters serviceConnectionParams)
        {
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.ServiceConnection, serviceConnectionParams.ComputerName, null, serviceConnectionParams.Port, null, serviceConnectionParams.UseHttps);
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.HttpsServicePathOverride, serviceConnectionParams.HttpsServicePath, null, null, null, null);
            paramsDb.UpdateSingleParameter(ParameterNamesDevice.HttpsStreamingPathOverride, serviceConnectionParams.HttpsStreamingPath, null, null, null, null);
        }
    }

}
