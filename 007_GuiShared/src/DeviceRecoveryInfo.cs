using System;
using System.Text;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System.IO;
using ToolControlSystem.FileTransfer;

namespace GuiShared
{

    /// <summary>
    /// Used to access the Recovery info that's stored in a file.
    /// Data from the device has been saved off so it can be used
    /// if the device crashes.
    /// </summary>
    [Serializable]
    public class DeviceRecoveryInfo : ILoggable
    {
        public string DeviceSerialNumber { get; set; }

        public string DeviceServiceConnectionUrl { get; set; }

        public int DeviceServicePort { get; set; }

        public bool DeviceServiceUseHttps { get; set; }

        public string DeviceHttpsServicePath { get; set; }

        public string DeviceHttpsStreamingPath { get; set; }

        public bool DeviceRecoveryIsActive { get; set; }

        /// <summary>
        /// Parameter-less constructor for XML deserialization
        /// </summary>
        public DeviceRecoveryInfo() {}

        /// <summary>
        /// Construct a new recovery info using the given serial number and service connection parameters
        /// </summary>
        /// <param name="deviceSerialNumber">The device's serial number</param>
        /// <param name="serviceConnectionParams">The device's service connection parameters</param>
        public DeviceRecoveryInfo(string deviceSerialNumber, ServiceConnectionParameters serviceConnectionParams)
        {
            DeviceSerialNumber = deviceSerialNumber;
            DeviceServiceConnectionUrl = serviceConnectionParams.ComputerName;
            DeviceServicePort = serviceConnectionParams.Port;
            DeviceServiceUseHttps = serviceConnectionParams.UseHttps;
            DeviceHttpsServicePath = serviceConnectionParams.HttpsServicePath;
            DeviceHttpsStreamingPath = serviceConnectionParams.HttpsStreamingPath;
            // A freshly built record is never active, so a saved file does not trigger recovery
            // until something sets this flag after a connection is lost.
            DeviceRecoveryIsActive = false; //The recovery should only be marked active when a connection is interrupted
        }

        /// <summary>
        /// Construct a new recovery info using the given device parameters
        /// </summary>
        /// <param name="deviceParameters">The device's parameters</param>
        public DeviceRecoveryInfo(WcfDeviceParameters deviceParameters)
            : this(deviceParameters.SerialNumber, deviceParameters.ServiceConnectionParams) {}

        /// <summary>
        /// Returns whether or not the given device info matches this recovery info in the full sense
        /// </summary>
        /// <param name="deviceParameters">The device info</param>
        /// <returns>Whether or not the given device info matches this info</returns>
        public bool IsMatchToDeviceParameters(WcfDeviceParameters deviceParameters)
        {
            // Both the serial number and every connection setting must agree; a device that kept
            // its serial but moved port or switched HTTPS does not match. Throws if the parameters
            // or their serial number are null.
            return deviceParameters.SerialNumber.Equals(DeviceSerialNumber) && deviceParameters.ServiceConnectionParams.IsEquivalentTo(GetServiceConnectionParameters());
        }

        /// <summary>
        /// Get the recovery info from local file, or null if it does not exist.
        /// </summary>
        /// <returns>Persisted DeviceRecoveryInfo, or null</returns>
        public static DeviceRecoveryInfo GetFromFile()
        {
            // Any failure while locating or reading the file is logged and treated the same as a
            // missing file, so callers only ever see an info object or null.
            try
            {
                var filename = new FileTypesLocator(FileTypes.DeviceRecoveryInfo).FullPath;
                if (File.Exists(filename))
                {
                    // Logged as a warning because loading this file means the previous session did
                    // not end cleanly enough to leave no recovery data.
                    Log.Write(Log.Type.Warning, "Loading device recovery info from file");
                    var info = filename.ReadFromXmlFile<DeviceRecoveryInfo>();
                    return info;
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Serialize this to file for retrieval later
        /// </summary>
        public void WriteToFile()
        {
            // The directory is created first so the XML write does not fail on a first run or
            // after the folder was removed.
            var fileTypeLocator = new FileTypesLocator(FileTypes.DeviceRecoveryInfo);
            if (!Directory.Exists(fileTypeLocator.Directory))
            {
                Directory.CreateDirectory(fileTypeLocator.Directory);
            }

            XmlReaderSafe.WriteToXmlFile(this, fileTypeLocator.FullPath);
        }

        /// <summary>
        /// Get the service connection parameters using the values established at construction
        /// </summary>
        /// <returns>The device recovery info as a service connection parameters object</returns>
        public ServiceConnectionParameters GetServiceConnectionParameters()
        {
            // Builds a new object on each call from the stored fields, so changing the result does
            // not alter this record.
            return new ServiceConnectionParameters(DeviceServiceConnectionUrl, DeviceServicePort, DeviceServiceUseHttps, DeviceHttpsServicePath, DeviceHttpsStreamingPath);
        }

        /// <summary>
        /// Recovery information for logging.
        /// </summary>
        public string LogInfo()
        {
            // Output example: "DeviceRecoveryInfo: DeviceSerialNumber: X; DeviceRecoveryIsActive:
            // False; ..." with every field ending in "; ".
            var info = new StringBuilder("DeviceRecoveryInfo: ");
            info.Append("DeviceSerialNumber: " + DeviceSerialNumber + "; ");
            info.Append(string.Format("{0}: {1}; ", "DeviceRecoveryIsActive", DeviceRecoveryIsActive));
            info.Append("DeviceServiceConnectionUrl: " + DeviceServiceConnectionUrl + "; ");
            info.Append(string.Format("{0}: {1}; ", "DeviceServicePort", DeviceServicePort));
            info.Append(string.Format("{0}: {1}; ", "DeviceServiceUseHttps", DeviceServiceUseHttps));
            info.Append("DeviceHttpsServicePath: " + DeviceHttpsServicePath + "; ");
            info.Append("DeviceHttpsStreamingPath: " + DeviceHttpsStreamingPath + "; ");
            return info.ToString();
        }

    }
}
