/*
 * Holds a camera board's calibration records together with its serial number, device name and a
 * UTC creation stamp, and stores them as one JSON file per serial number. GetLocator builds the
 * file location from a file-transfer request of type CameraCalibrationData, so WriteToFile,
 * LoadFromFile and DeleteFile for the same serial number all use the same path. LoadFromFile
 * returns null when no file exists, and turns a parse failure into a ToolControlException after
 * logging the original exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.CameraBoard
{
    [Serializable]
    public class CameraCalibrationSet
    {
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        public string TimeStamp { get; set; }

        public CameraCalibrationData[] CalData { get; set; }

        public CameraCalibrationSet(string serialNumber, string deviceName, IEnumerable<CameraCalibrationData> calData)
        {
            SerialNumber = serialNumber;
            DeviceName = deviceName;
            // The stamp is month/day/year with a 24-hour clock in UTC, formatted with the
            // invariant culture so the text is the same on any machine locale.
            TimeStamp = DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            // ToArray takes a copy of the sequence at construction, so later changes to the
            // caller's collection do not reach CalData, and a null calData throws here.
            CalData = calData.ToArray();
        }

        // for serialization
        private CameraCalibrationSet() { }

        #region Info
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("CameraCalibrationSet: ");
            sb.Append("SerialNumber: " + SerialNumber + "; ");
            sb.Append("DeviceName: " + DeviceName + "; ");
            sb.Append("TimeStamp: " + TimeStamp + ";\n");
            sb.Append(CameraCalibrationData.LogInfo(CalData));

            return sb.ToString();
        }
        #endregion Info

        #region Persistence
        public void WriteToFile()
        {
            FileTypesLocator locator = GetLocator(SerialNumber);
            // The directory is created first because File.WriteAllText does not create missing
            // folders.
            locator.CreateDirectoryIfDoesNotExist();

            string fullpath = locator.FullPath;
            // Any existing file for this serial number is overwritten in full with single-line
            // JSON of the public properties.
            File.WriteAllText(fullpath, JsonConvert.SerializeObject(this, Formatting.None));
        }

        public static CameraCalibrationSet LoadFromFile(string serialNumber)
        {
            FileTypesLocator locator = GetLocator(serialNumber);

            if (File.Exists(locator.FullPath))
            {
                CameraCalibrationSet retVal;
                try
                {
                    retVal = JsonConvert.DeserializeObject<CameraCalibrationSet>(File.ReadAllText(locator.FullPath));
                }
                catch (Exception e)
                {
                    Common.Log.Write(e);
                    // The caller never gets a partially read set; the JSON error is logged above
                    // and replaced by a critical ToolControlException.
                    throw new ToolControlException(new ConditionInfo(ConditionCodes.CriticalException, ConditionLocations.CameraCalibrationSet_LoadFromFileParseFailed));
                }

                return retVal;
            }
            // A missing file is a normal case and yields null rather than an exception.
            return null;
        }

        public static void DeleteFile(string serialNumber)
        {
            // File.Delete does nothing when the file itself is absent, so this can be called for a
            // serial number that was never saved.
            File.Delete(GetLocator(serialNumber).FullPath);
        }

        private static FileTypesLocator GetLocator(string serialNumber)
        {
            return new FileTypesLocator(new WcfFileTransferRequest
            {
                Type = FileTypes.CameraCalibrationData,
                SerialNumber = serialNumber
            }, null, false);
        }
        #endregion Persistence
    }
}
