/*
 * Works out where each kind of transferred file is stored on disk, from process-wide static
 * settings plus one transfer request. One of the Config methods sets the static mode flag, file
 * server root, per-service subfolder, folder-name override and ProgramData root override, and
 * every later path is built from that state. The constructor maps the request's FileTypes value to
 * a file name and folder in one switch, passing request-supplied names and serial numbers through
 * AsSingleSegment. The resulting locator exposes FileName, Directory and FullPath, with helpers to
 * create the folder, clear its files and copy a default file into place.
 */
using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    public class FileTypesLocator
    {
        /// <summary>
        /// True only after ConfigForServiceOrServiceConfig; several file types switch between a
        /// bare relative folder and a folder under ProgramData on this flag.
        /// </summary>
        private static bool mIsService;
        /// <summary>
        /// File server root from the service preferences; the other Config methods set it to null
        /// so GetTargetFileServerPath falls back to the per-service ProgramData folder.
        /// </summary>
        private static string mFileServer;
        /// <summary>
        /// Subfolder of ProgramDataDir holding this service's or connection's data; still null if
        /// no Config method has set it, which makes ProgramData_Service_Dir equal ProgramDataDir.
        /// </summary>
        private static string mServicePath;

        /// <summary>
        /// Replaces the executable-derived folder name in ProgramDataDir when not null.
        /// </summary>
        private static string mServiceNameOverride;

        /// <summary>
        /// Must run before any locator is built, since every path below reads these static fields.
        /// mServicePath, the name override and the folder override are set before migration, so the
        /// migration resolves the same paths as every later call.
        /// </summary>
        public static void ConfigForServiceOrServiceConfig(ServicePreferences preferences, bool migrateLegacyDirectories = false, string serviceNameOverride = null)
        {
            mIsService = true;
            mFileServer = preferences.FileServerPath;

            // The service always uses the same fixed subfolder name, so its data folder does not
            // depend on the port it listens on.
            mServicePath = FileDirectoryConstants.SERVICE_DEFAULT_FILE_SERVER_DIRECTORY;
            // A null argument clears any earlier override, so the folder name falls back to the
            // executable name.
            mServiceNameOverride = serviceNameOverride;
            // Called with no suggestion, so only the override file can redirect the ProgramData
            // root for the service.
            CheckForProgramDataFolderOverride();

            if (migrateLegacyDirectories)
            {
                MigrateServiceLegacyDirectories(preferences);
            }
        }

        /// <summary>
        /// Points the locator at a per-connection cache for one host and port; the file server root
        /// is cleared, so server-relative paths land in this local cache.
        /// </summary>
        public static void ConfigForAdminClient(string hostName, int port, bool clearDeviceDataCache = false)
        {
            mIsService = false;
            mFileServer = null;
            // For host "srv" and port 8000 this gives "srv\8000" on Windows, so each server
            // connection gets its own cache folder.
            mServicePath = Path.Combine(hostName, port.ToString());
            // Must precede the cache deletion below so the deleted path is computed under the same
            // root that later lookups use.
            CheckForProgramDataFolderOverride();
            if (clearDeviceDataCache)
            {
                try
                {
                    // With mFileServer null this resolves to ProgramData_Service_Dir plus
                    // "DeviceData", for example ...\srv\8000\DeviceData.
                    var deviceDataCachePath = Path.Combine(GetTargetFileServerPath(null), FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    if (System.IO.Directory.Exists(deviceDataCachePath))
                    {
                        System.IO.Directory.Delete(deviceDataCachePath, true);
                    }
                }
                catch (Exception err)
                {
                    // Failure to clear the cache is logged and swallowed, so configuration still
                    // completes with the old cache left in place.
                    Common.Log.Write(err);
                }
            }
        }

        /// <summary>
        /// The given name replaces the executable name as the ProgramData subfolder; mServicePath
        /// is left unchanged.
        /// </summary>
        public static void ConfigForUtilityApps(string desiredFolderAppName)
        {
            mIsService = false;
            mFileServer = null;
            mServiceNameOverride = desiredFolderAppName;
            CheckForProgramDataFolderOverride();
        }
        
        /// <summary>
        /// Picks a suggested ProgramData root by platform; the override file, if present, still
        /// wins over the suggestion.
        /// </summary>
        public static void ConfigForDevice()
        {
            mIsService = false;
            mFileServer = null;

            var isCurrentlyLinux = false;
            var linuxDeviceProgramDataFolderOverride = "/var/Tool Control System";
            var programDataFolderOverride = linuxDeviceProgramDataFolderOverride;

            // On Unix the fixed "/var/Tool Control System" root is always suggested.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                isCurrentlyLinux = true;
            }
            else
            {
                programDataFolderOverride = "E:\\V9\\Tool Control System";
                try
                {
                    // Elsewhere the fixed drive folder is suggested only if it already exists; any
                    // error while checking leaves the default CommonApplicationData root in use.
                    if (System.IO.Directory.Exists(programDataFolderOverride))
                    {
                        isCurrentlyLinux = true;
                    }
                }
                catch (Exception)
                { }
            }

            // A null suggestion leaves ProgramDataFolderOverride null, so ProgramDataDir uses
            // CommonApplicationData.
            CheckForProgramDataFolderOverride(isCurrentlyLinux ? programDataFolderOverride : null);

        }

        /// <summary>
        /// When null, ProgramDataDir roots itself at CommonApplicationData\Tool Control System.
        /// </summary>
        public static string ProgramDataFolderOverride { get; private set; }

        /// <summary>
        /// The suggestion is assigned first and the override file replaces it when present, so the
        /// file takes priority over any platform default.
        /// </summary>
        private static void CheckForProgramDataFolderOverride(string suggestedOverrideIfNoFilePresent = null)
        {
            ProgramDataFolderOverride = suggestedOverrideIfNoFilePresent;

            // Relative name, so the file is looked up in the process's current working directory.
            var filePath = "ProgramFolderPathOverride.xml";

            if (File.Exists(filePath))
            {
                try
                {
                    var result = Common.XmlReaderSafe.ReadFromXmlFile<ProgramFolderOverrideFileSettings>(filePath);

                    // A file whose OverridePath is missing or null sets the override back to null,
                    // discarding the suggestion.
                    ProgramDataFolderOverride = result.OverridePath;
                }
                catch (Exception err)
                {
                    // A malformed override file stops configuration with a deserialization
                    // condition instead of silently using the default root.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.DeserializationError,
                        ConditionLocations.ReadProgramDataFolderOverride, err.Message));
                }
            }
        }

        /// <summary>
        /// Shape of the XML override file; only its OverridePath value is read.
        /// </summary>
        [Serializable]
        public class ProgramFolderOverrideFileSettings
        {
            public string OverridePath { get; set; }
        }
        
        /// <summary>
        /// Root folder plus the name override or the executable name without extension; with no
        /// overrides and a process named "Svc.exe" this is CommonApplicationData\Tool Control
        /// System\Svc.
        /// </summary>
        private static string ProgramDataDir =>
            Path.Combine(ProgramDataFolderOverride ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tool Control System"), mServiceNameOverride ?? Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));

        private static string ProgramData_Service_Dir => GetProgramDataServiceDir(mServicePath);


        /// <summary>
        /// A null servicePath combines with an empty string, giving ProgramDataDir itself.
        /// </summary>
        private static string GetProgramDataServiceDir(string servicePath) => Path.Combine(ProgramDataDir, servicePath ?? string.Empty);


        /// <summary>
        /// Moves the older port-named folder to the fixed service folder, but only when the fixed
        /// folder is missing, so it does nothing on later starts.
        /// </summary>
        private static void MigrateServiceLegacyDirectories(ServicePreferences preferences)
        {
            if (!System.IO.Directory.Exists(ProgramData_Service_Dir))
            {
                Common.Log.Write($"Expected directory missing: {ProgramData_Service_Dir}");
                // For ServicePort 8080 the legacy folder is ProgramDataDir\8080, moved to
                // ProgramDataDir\DefaultFileServer.
                var legacyPath = GetProgramDataServiceDir(preferences.ServicePort.ToString());
                if (System.IO.Directory.Exists(legacyPath))
                {
                    Common.Log.Write($"Moving {legacyPath} to {ProgramData_Service_Dir}");
                    // Returns right after the move so the fixed folder is not created a second
                    // time.
                    System.IO.Directory.Move(legacyPath, ProgramData_Service_Dir);
                    return;
                }
                Common.Log.Write($"Legacy directory missing: {legacyPath}");
                Common.Log.Write($"Creating empty expected directory: {ProgramData_Service_Dir}");
                // With neither folder present an empty fixed folder is created, so the next start
                // skips migration.
                System.IO.Directory.CreateDirectory(ProgramData_Service_Dir);
            }
        }

        /// <summary>
        /// Staging folder for received files; it sits under the per-service folder even when a
        /// separate file server root is configured.
        /// </summary>
        public static string TemporaryFileDir => Path.Combine(ProgramData_Service_Dir, "transfertemp");

        public static string GetTargetFileServerPath(string fileServerOverride)
        {
            // Priority: per-call override, then the service's configured file server, then the
            // local per-service folder; in every non-service mode mFileServer is null, so the last
            // two collapse into the local folder.
            return fileServerOverride ?? mFileServer ?? ProgramData_Service_Dir;
        }

        /// <summary>
        /// Reads only the static settings plus the request, so a locator made before any Config
        /// call resolves against the defaults. Types not listed in the switch throw
        /// NotImplementedException.
        /// </summary>
        public FileTypesLocator(WcfFileTransferRequest fileInfo, string fileServerOverride = null, bool restoreFromDefaultIfDoesNotExist = false)
        {
            string newDirectory;
            string newFileName;
            string defaultFilePath = null;

            // Resolved once up front; only the cases that use it are affected by
            // fileServerOverride, while ProgramDataDir and TemporaryFileDir cases ignore it.
            var targetFileServerDir = GetTargetFileServerPath(fileServerOverride);

            switch (fileInfo.Type)
            {
                // Image names embed the index and timestamp, for example index 12 and ticks 900
                // give "Employee12-900.jpg", so each new upload gets a distinct file.
                case FileTypes.EmployeeImage:
                    newFileName = GetEmployeeImageFileName(fileInfo.TypeIndex, fileInfo.TimeStampTicks);
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.IMAGES_DIRECTORY,
                        FileDirectoryConstants.EMPLOYEE_IMAGES);
                    break;
                case FileTypes.InventoryImage:
                    newFileName =
                        $"{FileDirectoryConstants.INVENTORY_IMAGES}{fileInfo.TypeIndex}-{fileInfo.TimeStampTicks}.jpg";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.IMAGES_DIRECTORY,
                        FileDirectoryConstants.INVENTORY_IMAGES);
                    break;
                case FileTypes.VerificationImage:
                    newFileName =
                        $"{FileDirectoryConstants.VERIFICATION_IMAGES}{fileInfo.TypeIndex}-{fileInfo.TimeStampTicks}.jpg";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.IMAGES_DIRECTORY,
                        FileDirectoryConstants.VERIFICATION_IMAGES);
                    break;
                case FileTypes.ArchiveImage:
                    // A null FileName is allowed here and leaves the locator pointing at the
                    // archive root folder.
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    var archiveImageDirectory =
                        Path.Combine(targetFileServerDir, FileDirectoryConstants.ARCHIVE_IMAGES);
                    newDirectory = newFileName != null
                        ? ArchiveImageFileOps.GetDirectoryPathFromFileName(newFileName, archiveImageDirectory)
                        : archiveImageDirectory;
                    break;
                case FileTypes.DatabaseBackup:
                    // Each serial number gets its own DeviceData subfolder; Path.Combine throws
                    // ArgumentNullException when SerialNumber is null.
                    newFileName = $"{AsSingleSegment(fileInfo.SerialNumber)}.zip";
                    newDirectory =
                        Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                            AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.DATABASE);
                    break;
                // FoamFile and FoamFileNew share the name "DrawerN.txt" and differ only by folder.
                case FileTypes.FoamFile:
                    newFileName = $"Drawer{fileInfo.TypeIndex}.txt";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.FOAM_FILES);
                    break;
                case FileTypes.FoamFileAligned:
                    newFileName = $"Drawer{fileInfo.TypeIndex}_Aligned.txt";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.FOAM_FILES);
                    break;
                case FileTypes.FoamFileNew:
                    newFileName = $"Drawer{fileInfo.TypeIndex}.txt";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.NEW_FOAM_FILES);
                    break;
                case FileTypes.TrainedDrawerImage:
                    newFileName = $"Drawer{fileInfo.TypeIndex}TrainingImage.jpg";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY, AsSingleSegment(fileInfo.SerialNumber),
                        FileDirectoryConstants.TRAINING_IMAGES);
                    break;
                case FileTypes.WindowsEventsLog:
                    // The name is produced by WindowsEventLogExport from the request and stored
                    // locally under the Log folder, not on the file server.
                    newFileName = WindowsEventLogExport.GetBackedUpWindowsEventLogFileName(fileInfo);
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                // A bare relative folder, so the file lands under the process's current working
                // directory.
                case FileTypes.FirmwareConfig:
                    newFileName = "firmware.xml";
                    newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.DeviceConfigOverride:
                    newFileName = "deviceConfigOverride.xml";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    break;
                case FileTypes.DeviceRecoveryInfo:
                    newFileName = "deviceRecoveryInfo.xml";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    break;
                case FileTypes.CameraFirmware:
                    newFileName = "Camera.s28";
                    newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.LockBoardFirmware:
                    newFileName = "LockBoard.srec";
                    newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.BatteryFirmware:
                    newFileName = "BatteryControl.hex";
                    newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.LockBoardWindowsFirmware:
                    newFileName = "ToolBoxLockBoard_ARM_Debug.appxbundle";
                    newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.LockBoardLinuxFirmware:
                    newFileName = "Update_ToolBoxLockBoardLinux.l5u";
                    // On Unix the firmware folder sits under ProgramDataDir; elsewhere it stays
                    // relative to the working directory like the other firmware files.
                    if (Environment.OSVersion.Platform == PlatformID.Unix)
                    {
                        newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY);
                    }
                    else
                    {
                        newDirectory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    }
                    break;
                case FileTypes.DrawerTrainingDiagnostics:
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory = Path.Combine(ProgramDataDir,
                        FileDirectoryConstants.TRAINING_DIAGNOSTICS,
                        $"Drawer {fileInfo.TypeIndex}");
                    break;
                case FileTypes.WebCamEmulatorImage:
                    // Falls back to "CamEmulator.jpg" when the request carries no file name.
                    newFileName = AsSingleSegment(fileInfo.FileName) ?? "CamEmulator.jpg";
                    newDirectory = ProgramData_Service_Dir;
                    break;
                case FileTypes.LicenseFile:
                    newFileName = "license.xml";
                    // The service keeps the license relative to its working directory; other modes
                    // keep it under ProgramDataDir.
                    newDirectory = mIsService ? FileDirectoryConstants.LICENSE_FILES : Path.Combine(ProgramDataDir, FileDirectoryConstants.LICENSE_FILES);
                    break;
                case FileTypes.Log:
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                case FileTypes.DeviceConfigLog:
                    newFileName = "DeviceConfig.log";
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                case FileTypes.EulaAcceptance:
                    newFileName = "eulaAcceptance.json";
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                case FileTypes.RfidTestData:
                    // A null StartTime formats as an empty string, giving names like
                    // "AntennaTest_SN1_.csv".
                    newFileName = $"AntennaTest_{AsSingleSegment(fileInfo.SerialNumber)}_{fileInfo.StartTime:yyyyMMdd_HH_mm_ss}.csv";
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                // Uploaded device files are staged per serial number under TemporaryFileDir,
                // keeping the original file name.
                case FileTypes.UploadedDeviceLog:
                case FileTypes.UploadedDeviceDb:
                case FileTypes.UploadedDeviceConfigLog:
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory =
                        Path.Combine(TemporaryFileDir, AsSingleSegment(fileInfo.SerialNumber));
                    break;
                case FileTypes.UploadedWindowsEventLog:
                    newFileName = WindowsEventLogExport.GetBackedUpWindowsEventLogFileName(fileInfo);
                    newDirectory =
                        Path.Combine(TemporaryFileDir, AsSingleSegment(fileInfo.SerialNumber));
                    break;
                case FileTypes.SoundFileCustom:
                    // Enum.GetName returns null for a TypeIndex not defined in SoundFiles, which
                    // leaves the name as just ".wav"; FileName here names the audio subfolder, not
                    // the file.
                    newFileName = Enum.GetName(typeof(SoundFiles), fileInfo.TypeIndex) + ".wav";
                    newDirectory =
                        Path.Combine(targetFileServerDir, FileDirectoryConstants.AUDIO_DIRECTORY, AsSingleSegment(fileInfo.FileName));
                    break;
                    case FileTypes.SoundFileStatusWarning:
                        // Status and verification sounds get no extension; the index alone
                        // distinguishes them.
                        newFileName = $"StatusType{fileInfo.TypeIndex}";
                        newDirectory =
                                Path.Combine(targetFileServerDir, FileDirectoryConstants.AUDIO_DIRECTORY,
                                    AsSingleSegment(fileInfo.FileName));
                        break;
                    case FileTypes.SoundFileVerification:
                        newFileName = $"Verification{fileInfo.TypeIndex}";
                        newDirectory =
                                Path.Combine(targetFileServerDir, FileDirectoryConstants.AUDIO_DIRECTORY,
                                    AsSingleSegment(fileInfo.FileName));
                        break;

                // The service stores installers in a relative Updates folder; clients use Updates
                // under their per-connection folder.
                case FileTypes.UpdateAdminClient:
                    newFileName = "Installer_AdminClient.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateAdminClientLocalUser:
                    newFileName = "Installer_AdminClientLocalUser.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;

                case FileTypes.UpdateDevice:
                    newFileName = "Installer_Device.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateLockerHub:
                    newFileName = "Installer_LockerHub.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdatePortal:
                    newFileName = "Installer_Portal.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateToolCrib:
                    newFileName = "Installer_ToolCrib.msi";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateKeylessEntry:
                    newFileName = "Update_KeylessEntry.l5u";
                    newDirectory = mIsService
                        ? FileDirectoryConstants.UPDATES_DIRECTORY
                        : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                // Unlike the other update types, this one always uses the per-service Updates
                // folder, even in the service.
                case FileTypes.UpdateLockBoardLinux:
                    newFileName = "Update_ToolBoxLockBoardLinux.l5u";
                    newDirectory =
                        Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.FilesFromDevice:
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory = TemporaryFileDir;
                    break;
                case FileTypes.EmployeeBiometrics:
                    newFileName = $"{fileInfo.TypeIndex}.bin";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.BIOMETRICS_DIRECTORY);
                    break;
                case FileTypes.FaceTemplate:
                    newFileName = $"{fileInfo.TypeIndex}.tmp";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.FACE_TEMPLATES_DIRECTORY);
                    break;

                case FileTypes.ScheduledReport:
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory = TemporaryFileDir;
                    break;
                
                case FileTypes.ServicePreferences:
                    newFileName = "servicePreferences.xml";
                    // Empty directory means FullPath is just the file name, resolved against the
                    // working directory.
                    newDirectory = string.Empty;

                    // One of the few types with a default file; only such types can be restored by
                    // RestoreDefaultIfDoesNotExist.
                    defaultFilePath = "servicePreferences_Default.xml";
                    break;

                case FileTypes.AdminClientPreferences:
                    newFileName = "adminClientPreferences.xml";
                    newDirectory = ProgramDataDir;

                    defaultFilePath = "adminClientPreferences_Default.xml";
                    break;

                case FileTypes.CameraPreferences:
                    newFileName = "cameraPreferences.json";
                    newDirectory = ProgramDataDir;
                    break;

                    case FileTypes.DeviceServiceAccessCode:
                        newFileName = "srvc.txt";
                        newDirectory = ProgramData_Service_Dir;
                        break;

                case FileTypes.DatabaseFile:
                    newFileName = AsSingleSegment(fileInfo.FileName) + ".db";
                    newDirectory = ProgramData_Service_Dir;

                    // For FileName "main" this gives "main.db" with the default copy
                    // "main_Default.db" taken from the working directory.
                    defaultFilePath = AsSingleSegment(fileInfo.FileName) + "_Default.db";
                    break;

                case FileTypes.PocketSignature:
                    newFileName = $"{fileInfo.TypeIndex}.json";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.POCKET_SIGNATURES_DIRECTORY);
                    break;

                case FileTypes.DrawerData:
                    newFileName = $"{fileInfo.TypeIndex}.json";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber), FileDirectoryConstants.DRAWER_DATA_DIRECTORY);
                    break;

                case FileTypes.DeviceParameters:
                    newFileName = $"{FileTypes.DeviceParameters}.json";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber));
                    break;
                case FileTypes.CameraCalibrationData:
                    newFileName = $"{FileTypes.CameraCalibrationData}.json";
                    newDirectory = Path.Combine(targetFileServerDir,
                        FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                        AsSingleSegment(fileInfo.SerialNumber));
                    break;
                // Both service key versions live in the working directory under different names,
                // so each format is read from its own file.
                case FileTypes.ServiceKeyV9_0_5_X:
                    newFileName = "tcs-s.xml";
                    newDirectory = string.Empty;
                    break;

                case FileTypes.ServiceKey:
                    newFileName = "tcs-s2.xml";
                    newDirectory = string.Empty;
                    break;

                case FileTypes.DeviceKey:
                    newFileName = "tcs-d2.xml";
                    // The service reads the device key from the working directory; other modes
                    // read it from ProgramDataDir.
                    newDirectory = mIsService ? string.Empty : ProgramDataDir;
                    break;
                
                case FileTypes.EmployeeSignature:
                    newFileName = $"{fileInfo.TypeIndex}.enc";
                    // Decoding the date from the session id in TypeIndex happens in every mode,
                    // even though only the service uses it.
                    var sessionDate = EventLogInfo.GetDateTimeFromSessionId(fileInfo.TypeIndex);
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.EMPLOYEE_SIGNATURES);
                    if (mIsService)
                    {
                        // The service nests signatures by year, zero-padded month and serial, for
                        // example month 3 becomes "03".
                        newDirectory = Path.Combine(newDirectory, sessionDate.Year.ToString(), sessionDate.Month.ToString("d2"), AsSingleSegment(fileInfo.SerialNumber));
                    }
                    break;

                case FileTypes.LockerHubPreferences:
                    newFileName = "ToolKioskPreferences.json";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY, AsSingleSegment(fileInfo.SerialNumber));
                    break;

                case FileTypes.InstallerLog:
                    newFileName = "InstallerLog.log";
                    newDirectory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;

                case FileTypes.ServiceJoinFiles:

                    newFileName = AsSingleSegment(fileInfo.FileName);
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY, FileDirectoryConstants.SERVICE_JOIN_FILES);
                    break;

                case FileTypes.Attachment:
                    // Requires the request to be a WcfAttachmentInfoTransferRequest; Validate runs
                    // before any of its fields are used.
                    var attachmentInfo = fileInfo as WcfAttachmentInfoTransferRequest;
                    attachmentInfo.Validate();
                    newFileName = AsSingleSegment(fileInfo.FileName);
                    
                    var attachmentTypeDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.ATTACHMENTS_DIRECTORY);
                    if (attachmentInfo.RecycleBin)
                    {
                        // Recycled attachments mirror the normal layout under a "Recycle Bin"
                        // subfolder.
                        attachmentTypeDirectory =
                            Path.Combine(attachmentTypeDirectory, "Recycle Bin");
                    }
                    
                    // Layout is Attachments\[Recycle Bin\]ObjectType\TypeIndex, so each owning
                    // object gets its own folder.
                    newDirectory = Path.Combine(attachmentTypeDirectory, attachmentInfo.ObjectType.ToString(), fileInfo.TypeIndex.ToString());
                    break;

                case FileTypes.BadgeScannerConfig:
                    // A missing StartTime gives "badgeConfig-0.hwg+".
                    newFileName = $"badgeConfig-{fileInfo.StartTime?.Ticks ?? 0L}.hwg+";
                    newDirectory = Path.Combine(targetFileServerDir, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    break;

                default:
                    throw new NotImplementedException();
            }

            // FileName and Directory are fixed at construction; changing the static configuration
            // later does not move an existing locator.
            FileName = newFileName;
            Directory = newDirectory;

            if (restoreFromDefaultIfDoesNotExist)
            {
                // Only after both properties are set, because restoring reads FullPath.
                RestoreDefaultIfDoesNotExist(defaultFilePath);
            }
        }

        /// <summary>
        /// Public so other code can rebuild an employee image name without building a locator,
        /// using the same pattern the constructor uses.
        /// </summary>
        public static string GetEmployeeImageFileName(int typeIndex, long timeStampTicks)
        {
            return $"{FileDirectoryConstants.EMPLOYEE_IMAGES}{typeIndex}-{timeStampTicks}.jpg";
        }

        /// <summary>
        /// Keeps a request-supplied value to one path component by rejecting ".", "..", invalid
        /// file-name characters and both separator characters. Null passes through unchanged, so
        /// each caller handles a missing value itself.
        /// </summary>
        private static string AsSingleSegment(string segment)
        {
            if (segment != null &&
                (segment == "." || segment == ".." ||
                 segment.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
                 segment.IndexOf(Path.DirectorySeparatorChar) >= 0 ||
                 segment.IndexOf(Path.AltDirectorySeparatorChar) >= 0))
            {
                throw new ArgumentException($"Invalid file or folder name: {segment}");
            }
            return segment;
        }

        /// <summary>
        /// Only Type is set, so any type whose path uses FileName, SerialNumber or TypeIndex sees
        /// null or zero values here.
        /// </summary>
        public FileTypesLocator(FileTypes type, bool restoreFromDefaultIfDoesNotExist = false) : this(new WcfFileTransferRequest { Type = type },
            null, restoreFromDefaultIfDoesNotExist)
        { }

        public string FileName { get; }

        public string Directory { get; }

        /// <summary>
        /// Path.Combine ignores Directory when FileName is rooted and throws when either is null.
        /// </summary>
        public string FullPath => Path.Combine(Directory, FileName);

        /// <summary>
        /// Copies the default file only if the target is missing and a default exists; every
        /// outcome is logged and any exception is swallowed, leaving later code to deal with a
        /// missing file.
        /// </summary>
        private void RestoreDefaultIfDoesNotExist(string defaultFilePath)
        {
            try
            {
                if (!File.Exists(FullPath))
                {
                    // Types without a default, most of them, only log a warning here.
                    if (string.IsNullOrEmpty(defaultFilePath))
                    {
                        Common.Log.Write(Common.Log.Type.Warning, $"{FullPath} not found! Cannot restore default because no default file path found!");
                        return;
                    }

                    if (!File.Exists(defaultFilePath))
                    {
                        Common.Log.Write(Common.Log.Type.Warning, $"{FullPath} not found! Cannot restore default because default file ({defaultFilePath}) does not exist!");
                        return;
                    }

                    Common.Log.Write(Common.Log.Type.Information, $"{FullPath} not found! Restoring default: {defaultFilePath}");
                    // The default path is relative, so it is read from the working directory; the
                    // target folder must already exist or the copy fails and is logged below.
                    File.Copy(defaultFilePath, FullPath);
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(Common.Log.Type.Warning,
                    $"We are going to ignore this exception and let the system handle the expected file being missing somewhere else: {e}");
            }
        }

        /// <summary>
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        public void CreateDirectoryIfDoesNotExist()
        {
            if (!System.IO.Directory.Exists(this.Directory))
            {
                System.IO.Directory.CreateDirectory(this.Directory);
            }
        }

        public void DeleteFilesInDirectory(string filter = "*")
        {
            // Only top-level files matching the filter are listed; a missing directory throws
            // here, before any deletion.
            var deleteFileNames = System.IO.Directory.GetFiles(this.Directory, filter);

            foreach (var fileName in deleteFileNames)
            {
                try
                {
                    Common.Log.Write($"Deleting {fileName}");
                    File.Delete(fileName);
                }
                catch (Exception err)
                {
                    // A file that cannot be deleted is logged and skipped, so the rest are still
                    // tried.
                    Common.Log.Write(err);
                }
            }
        }
        /// <summary>
        /// Folder names joined under the roots above; renaming one changes every path built with
        /// it, so files already stored under the old name would no longer be found.
        /// </summary>
        public class FileDirectoryConstants
        {
            public const string IMAGES_DIRECTORY = "Images";

            public const string EMPLOYEE_IMAGES = "Employee";

            public const string INVENTORY_IMAGES = "Inventory";

            public const string VERIFICATION_IMAGES = "Verifications";

            public const string ARCHIVE_IMAGES = "ArchiveImages";
            
            public const string DEVICE_FIRMWARE_DIRECTORY = "Firmware";

            public const string DEVICE_DATA_DIRECTORY = "DeviceData";

            public const string DATABASE = "Database";

            public const string TRAINING_IMAGES = "TrainingImages";
            public const string TRAINING_DIAGNOSTICS = "TrainingDiagnostics";
            public const string FOAM_FILES = "DrawerArchive";
            public const string NEW_FOAM_FILES = "NewFoamFiles";
            public const string SERVICE_JOIN_FILES = "ServiceJoin";

            public const string LICENSE_FILES = "LicenseFiles";

            public const string AUDIO_DIRECTORY = "Audio";

            public const string UPDATES_DIRECTORY = "Updates";

            public const string LOG_DIRECTORY = "Log";
            
            public const string ATTACHMENTS_DIRECTORY = "Attachments";

            public const string SERVICE_UPGRADE_FILES = "Update";

            public const string BIOMETRICS_DIRECTORY = "Biometrics";

            public const string FACE_TEMPLATES_DIRECTORY = "Faces";

            public const string POCKET_SIGNATURES_DIRECTORY = "PocketSignatures";
            public const string DRAWER_DATA_DIRECTORY = "DrawerData";

            public const string SERVICE_DEFAULT_FILE_SERVER_DIRECTORY = "DefaultFileServer";

            public const string EMPLOYEE_SIGNATURES = "EmployeeSignatures";
        }
    }
}
