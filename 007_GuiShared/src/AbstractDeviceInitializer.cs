/*
 * Brings the device application up at startup. It claims a per-session named mutex so that a
 * second copy of the program cannot start, sets up file locations and logging, loads parameters
 * and config from the local SQLite device database, and then fills any gaps with defaults before
 * setting the UI culture and writing diagnostics. Initialize is the entry point and CustomInit is
 * its hook; by default the hook runs InitWithDatabase, which first checks the database file with
 * DbInitSQLITE and then updates and reads it. Failures are not thrown: they are stored in
 * DeviceInitializerResults.InitializationError, and later steps still run so the caller gets
 * results backed by defaults. Subclasses supply the OS-specific logging and the culture setting.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Threading;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using LogType = Common.Log.Type;

namespace GuiShared
{
    public abstract class AbstractDeviceInitializer
    {
        private enum DbInitResults
        {
            Success,
            SqlServerNotRunning,
            CouldNotReadDbPassword,
            CouldNotConnectToDb,
            DbCorrupted,
            DbNotExists
        }

        /// <summary>
        /// Called after the database step with the serial number, which is null when parameters
        /// were not loaded.
        /// </summary>
        protected abstract void OsSpecificLogging(string deviceSerialNumber);
        /// <summary>
        /// Receives the language of the final config, which is either the loaded config or the
        /// default one.
        /// </summary>
        protected abstract void SetUiCulture(Languages language);

        /// <summary>
        /// Runs only when no earlier step recorded an error. An override that skips the database
        /// load must set Parameters and Config itself, or the defaults are used.
        /// </summary>
        protected virtual void CustomInit(DeviceInitializerResults inProcessResults)
        {
            InitWithDatabase(inProcessResults);
        }

        /// <summary>
        /// Setup device/sdu config files and output diagnostics.
        /// </summary>
        protected DeviceInitializerResults Initialize(ApplicationTypes applicationType, DeviceHardwareTypes expectedDeviceHardwareType, bool isReinit, Mutex mutex = null)
        {
            // GuiType starts from the expected hardware type and is replaced later when a serial
            // number is known.
            var inProcessResults = new DeviceInitializerResults
            {
                ApplicationType = applicationType,
                GuiType = expectedDeviceHardwareType.GetGuiTypeFromDeviceHardwareType(),
            };

            // Historically the app was started via Windows Server, StartupInfo, using the service environment.
            // Now, the service environment is no longer used. We instead use a folder which contains the
            // environment info we need. Set the working folder to the binary folder.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var assembly = Assembly.GetEntryAssembly();
            var assemblyLocation = assembly.Location;
            // The entry assembly's file name becomes the mutex name, so each program executable
            // gets its own single-instance lock.
            var programName = Path.GetFileName(assemblyLocation);

            // A mutex passed in by the caller is reused instead of creating a new one. A null
            // result means another process already holds the name.
            inProcessResults.ProgramMutex = mutex ?? AcquireMutex(programName);
            if (inProcessResults.ProgramMutex == null)
            {
                // Returns at once with defaults and the already-running error, skipping log setup
                // and database access.
                inProcessResults.Parameters = GetDefaultDeviceParameters();
                inProcessResults.Config = GetDefaultDeviceConfig();
                inProcessResults.ConfigOverrides = new DeviceConfigOverrideFileSettings();
                inProcessResults.InitializationError = new ToolControlException(
                    new ConditionInfo(ConditionCodes.AppOpenFailKioskAlreadyRunning, ConditionLocations.LocationL955, null),
                    null);

                return inProcessResults;
            }

            // On reinit, file locations and the log are left as the first run set them up.
            if (isReinit)
            {
                Common.Log.Write("--- Reinitialize requested ---");
            }
            else
            {
                // Errors here are recorded but do not stop init. If both this step and the log
                // step fail, the log error replaces this one.
                try
                {
                    FileTypesLocator.ConfigForDevice();
                }
                catch (ToolControlException err)
                {
                    inProcessResults.InitializationError = err;
                }
                catch (Exception e)
                {
                    inProcessResults.InitializationError = new ToolControlException(
                        new ConditionInfo(ConditionCodes.Unknown, ConditionLocations.LocationL954, e.Message),
                        null);
                }

                try
                {
                    InitializeLog();
                }
                catch (UnauthorizedAccessException e)
                {
                    inProcessResults.InitializationError = new ToolControlException(
                        new ConditionInfo(ConditionCodes.LogFileOpenFail, ConditionLocations.LocationL956, e.Message),
                        null);

                    Common.Log.Write(e);
                }
                catch (Exception e)
                {
                    inProcessResults.InitializationError = new ToolControlException(
                        new ConditionInfo(ConditionCodes.Unknown, ConditionLocations.LocationL956, e.Message),
                        null);

                    Common.Log.Write(e);
                }
            }

            if (FileTypesLocator.ProgramDataFolderOverride != null)
            {
                Common.Log.Write($"Program data folder override is {FileTypesLocator.ProgramDataFolderOverride}");
            }
            else
            {
                Common.Log.Write("Using standard program data folder path");
            }

            // Read whether or not earlier steps failed. A null result is replaced by empty
            // settings further down.
            inProcessResults.ConfigOverrides = DeviceConfigOverrideFileSettings.GetFromFile();

            // Any recorded error skips the database, so Parameters and Config stay null and fall
            // back to defaults below.
            if (inProcessResults.InitializationError == null)
            {
                CustomInit(inProcessResults);
            }

            OsSpecificLogging(inProcessResults?.Parameters?.SerialNumber);

            if (inProcessResults.Parameters == null)
            {
                Common.Log.Write(LogType.Warning, "using DEFAULT device parameters");
                inProcessResults.Parameters = GetDefaultDeviceParameters();
            }

            if (inProcessResults.Config == null)
            {
                Common.Log.Write(LogType.Warning, "using DEFAULT device config");
                inProcessResults.Config = GetDefaultDeviceConfig();
            }

            if (inProcessResults.ConfigOverrides == null)
            {
                Common.Log.Write(LogType.Warning, "using DEFAULT config overrides");
                inProcessResults.ConfigOverrides = new DeviceConfigOverrideFileSettings();
            }

            SetUiCulture(inProcessResults.Config.Language);

            // Without a serial number (defaults or a blank database row), the hardware type is the
            // one the caller expected. With one, the hardware type, battery config and GUI type
            // are all derived from the serial.
            if (inProcessResults.Parameters.SerialNumber == null)
            {
                inProcessResults.Parameters.HardwareConfig = expectedDeviceHardwareType;
            }
            else
            {
                AssignDeviceInfoFromSerialNumber(inProcessResults.Parameters.SerialNumber, inProcessResults.Parameters);

                var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(inProcessResults.Parameters.SerialNumber);
                inProcessResults.GuiType = deviceInfo.Type.GetGuiTypeFromLocationType();
            }

            Common.Log.Write(inProcessResults.LogInfo());

            Common.Log.Write("Initial time status dump:" + Environment.NewLine + NetworkHelper.GetTimeInfoOutput());
            Common.Log.Write("Initial network status dump:" + Environment.NewLine + NetworkHelper.GetIpConfigOutput());
            Common.Log.Write("Initial wireless status dump:" + Environment.NewLine + NetworkHelper.GetWirelessConfigOutput(true));
            NetworkHelper.LogSystemInfo();

            return inProcessResults;
        }

        /// <summary>
        /// Decodes the serial and copies the battery configuration and hardware type; the hardware
        /// type also depends on whether the serial marks an emulator.
        /// </summary>
        public static void AssignDeviceInfoFromSerialNumber(string serialNumber, WcfDeviceParameters parameters)
        {
            var deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber);

            parameters.RechargeableHardwareConfig = deviceInfo.BatteryConfig;
            parameters.HardwareConfig = deviceInfo.Type.GetDeviceHardwareType(deviceInfo.IsEmulator);
        }

        /// <summary>
        /// Creates the log directory first, because the log writer is pointed at it.
        /// </summary>
        protected void InitializeLog()
        {
            var fileLocator = new FileTypesLocator(FileTypes.Log);
            fileLocator.CreateDirectoryIfDoesNotExist();
            LogExtensions.InitializeLog(fileLocator.Directory);
        }

        /// <summary>
        /// Reads only the first line of the service access code file. An empty line or any read
        /// error yields null, after logging a warning or the exception.
        /// </summary>
        private string ServiceAccessBackupFromFile()
        {
            try
            {
                using (var reader = new StreamReader(new FileTypesLocator(FileTypes.DeviceServiceAccessCode).FullPath))
                {
                    var sharedFileFolder = reader.ReadLine();
                    if (string.IsNullOrEmpty(sharedFileFolder))
                    {
                        Common.Log.Write(LogType.Warning, "Backup service access file is empty");
                        return null;
                    }

                    return sharedFileFolder;
                }
            }
            catch (Exception e)
            {
                // It is not necessarily a disaster if we fail to get the location we can use as a
                // backup to the usual service access, but log it so we can track down a file or
                // permission problem, if one is found.
                Common.Log.Write(e);
            }

            return null;
        }

        /// <summary>
        /// The Local\ prefix makes the check per login session. The mutex is created unowned, and
        /// the out flag reports whether this call created it, so a second process using the same
        /// name gets null. The handle kept in ProgramMutex is what keeps the name claimed.
        /// </summary>
        private Mutex AcquireMutex(string mutexName)
        {
            try
            {
                Console.WriteLine($"Acquiring mutex for {mutexName}");
                var mutex = new Mutex(false, "Local\\" + mutexName, out var acquired);
                return acquired ? mutex : null;
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Fallback parameters: no serial, Unrecognized hardware, locked, and no batteries or UPS.
        /// The heartbeat is stamped with the current UTC time, so each call returns a fresh object.
        /// </summary>
        public static WcfDeviceParameters GetDefaultDeviceParameters()
        {
            return new WcfDeviceParameters
            {
                SerialNumber = null,
                ServiceConnectionParams = new ServiceConnectionParameters(),
                FileSyncTimeStamp = null,
                HardwareConfig = DeviceHardwareTypes.Unrecognized,
                LockDelayCount = 5000,
                Locked = true,
                ProperShutdown = true,
                HeartbeatTime = DateTime.UtcNow,
                LoggedInEmployeeId = null,
                RechargeableHardwareConfig = BatteryControlConfig.NoBatteriesOrUPS,
                RfidDiagnosticTag = null,
                ServiceLockoutFailedAttempts = 0,
                UnlockDelayCount = 5000,
                CameraRgbLock = false,
                MacAddresses = null,
                ServiceParameters = new WcfServiceParameters()
            };
        }

        public static WcfConfig GetDefaultDeviceConfig()
        {
            // -1 is always used for config zero (the default) and never used for anything else
            return WcfConfig.GetDefault(-1);
        }

        /// <summary>
        /// DbInitSQLITE must succeed first; only then is the connection string stored on the
        /// results. Inside the SQL error wrapper it runs the schema updater, then on one open
        /// connection validates and loads the device parameters and looks up the device row by
        /// serial to find its inventory location.
        /// </summary>
        private void InitWithDatabase(DeviceInitializerResults initResults)
        {
            DbConnectionStringBuilder dbConnectionString;

            var result = DbInitSQLITE(out dbConnectionString);

            if (result != ConditionCodes.Success)
            {
                Common.Log.Write(LogType.Error, $"Could not initialize db, aborting init: {result}");
                initResults.InitializationError = new ToolControlException(new ConditionInfo(result, ConditionLocations.LocationL15, null), null);
                return;
            }
            else
            {
                initResults.DbConnectionString = dbConnectionString;
            }

            try
            {
                SqlErrorCatcher.SqlToToolControlWrapper(() =>
                {
                    new DbUpdater(dbConnectionString, false).DbUpdate();

                    using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        connection.Open();

                        var deviceParametersDb = new DeviceParametersDb(connection);

                        Common.Log.Write("Validating device parameters");
                        deviceParametersDb.ValidateDeviceParameters();

                        Common.Log.Write("Loading device parameters");
                        initResults.Parameters = deviceParametersDb.GetDeviceParameters();

                        Common.Log.Write("Loading device config");
                        // A null serial looks up the empty key. When no device row is found, -1
                        // selects the default config, the same id GetDefaultDeviceConfig uses.
                        var locationId = new WcfDeviceGetter(dbConnection: connection).GetByPrimaryKey(initResults.Parameters?.SerialNumber ?? "")?.InventoryLocationId ?? -1;
                        initResults.Config = new WcfConfigGetter(dbConnection: connection).GetAppliedConfigForLocationId(locationId);
                    };
                }, ConditionLocations.LocationL15);
            }
            catch (ToolControlException err)
            {
                // Errors the wrapper converts to ToolControlException become the init error; any
                // parameters loaded before the failure stay set.
                initResults.InitializationError = err;
            }
        }

        /// <summary>
        /// Switches DalFactory's engine to SQLite for the whole process, so every later DalFactory
        /// call uses it.
        /// </summary>
        private ConditionCodes DbInitSQLITE(out DbConnectionStringBuilder dbConnectionString)
        {
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;

            dbConnectionString = DalFactory.CreateSqliteFileDatabaseConnectionString("Device");

            var locator = new FileTypesLocator(new WcfFileTransferRequest()
            {
                Type = FileTypes.DatabaseFile,
                FileName = "Device",
            });

            var dbFileName = locator.FullPath;

            // A missing file is reported before any connection is opened.
            if (!File.Exists(dbFileName))
            {
                Common.Log.Write(LogType.Error, $"Database file does not exist: {dbFileName}");
                return ConditionCodes.DatabaseNotExists;
            }

            try
            {
                Common.Log.Write("Checking database integrity");

                using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    connection.Open();

                    using (var testCommand = DalFactory.GetDbCommand("PRAGMA integrity_check", connection))
                    {
                        var executeResult = (string)testCommand.ExecuteScalar();
                        Common.Log.Write(executeResult);
        
                        if (!String.Equals(executeResult, "ok", StringComparison.OrdinalIgnoreCase))
                        {
                            return ConditionCodes.DatabaseCorrupted;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(LogType.Error, $"Database integrity check failed:{Environment.NewLine}{e}");
                return ConditionCodes.DatabaseCorrupted;
            }

            return ConditionCodes.Success;
        }
    }
}
