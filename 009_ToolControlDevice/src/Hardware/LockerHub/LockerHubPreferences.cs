/*
 * Keeps per-device locker hub settings in a JSON file, whose path FileTypesLocator derives from
 * the LockerHubPreferences file type and a serial number. WriteToFile serializes the whole object
 * compactly. LoadFromFile turns a missing file and an unreadable one into distinct
 * ToolControlException codes. LogInfo builds a multi-line text dump for logging.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Common;
using Newtonsoft.Json;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub
{
    [Serializable]
    public class LockerHubPreferences
    {
        public void WriteToFile()
        {
            // The file is keyed by this instance's SerialNumber, so LoadFromFile with the same
            // serial reads it back.
            FileTypesLocator loc = GetLocator(SerialNumber);
            loc.CreateDirectoryIfDoesNotExist();
            // Overwrites any earlier file for this serial; every public property, TimeStamp
            // included, is written.
            File.WriteAllText(loc.FullPath, JsonConvert.SerializeObject(this, Formatting.None));
        }

        public static LockerHubPreferences LoadFromFile(string serialNumber)
        {
            FileTypesLocator loc = GetLocator(serialNumber);
            if (File.Exists(loc.FullPath))
            {
                try
                {
                    return JsonConvert.DeserializeObject<LockerHubPreferences>(File.ReadAllText(loc.FullPath));
                }
                catch (Exception e)
                {
                    // Only the message is logged, and the exception is replaced by
                    // LockerHubFileReadError, so callers can tell a corrupt file from a missing
                    // one (NoLockerHubConfigFile).
                    Log.Write(e.Message);
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.LockerHubFileReadError, ConditionLocations.LockerHubPreferences));
                }
            }
            throw new ToolControlException(new ConditionInfo(ConditionCodes.NoLockerHubConfigFile, ConditionLocations.LockerHubPreferences));
        }

        public static void DeleteFile(string serialNumber)
        {
            // File.Delete does not throw for an absent file in an existing directory, so deleting
            // preferences that were never written does nothing.
            File.Delete(GetLocator(serialNumber).FullPath);
        }

        private static FileTypesLocator GetLocator(string serialNumber)
        {
            return new FileTypesLocator(new WcfFileTransferRequest
            {
                Type = FileTypes.LockerHubPreferences,
                SerialNumber = serialNumber
            });
        }

        public LockerHubPreferences(string deviceSerialNumber, FxSetupInfo fxConfig, RotaryTambourSetupInfo txInfo)
        {
            SerialNumber = deviceSerialNumber;
            // A null fx config becomes a default FxSetupInfo, while a null txInfo stays null,
            // which LogInfo prints as "null".
            FxConfig = fxConfig ?? new FxSetupInfo();
            TxInfo = txInfo;
            // Month/day/year with a 24-hour clock in UTC and no zone marker; the invariant culture
            // keeps the separators fixed whatever the machine locale.
            TimeStamp = DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets nothing, so every property keeps its null default.
        /// </summary>
        private LockerHubPreferences()
        {
        }

        public string SerialNumber { get; set; }
        public string TimeStamp { get; set; }
        public FxSetupInfo FxConfig { get; set; }
        public RotaryTambourSetupInfo TxInfo { get; set; }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"LockerHubPreferences SerialNumber = {SerialNumber} TimeStamp = {TimeStamp}");
            sb.AppendLine("FxConfig: " + (FxConfig?.LogInfo() ?? "null"));
            sb.AppendLine("TxInfo: " + (TxInfo?.LogInfo() ?? "null"));
            return sb.ToString();
        }
    }
}
