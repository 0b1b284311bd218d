/*
 * Holds device settings that an optional override file can change, read as XML from the path the
 * file locator gives.
 */
using System;
using System.IO;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace GuiShared
{
    [Serializable]
    public class DeviceConfigOverrideFileSettings
    {
        public bool SkipDeviceHardDriveCacheSettingsCheck { get; set; }

        public string LogInfo()
        {
            return $"{nameof(SkipDeviceHardDriveCacheSettingsCheck)}: {SkipDeviceHardDriveCacheSettingsCheck}";
        }

        /// <summary>
        /// Returns defaults, with SkipDeviceHardDriveCacheSettingsCheck false, when the file is
        /// missing or when locating or reading it throws; the exception message is only logged.
        /// </summary>
        public static DeviceConfigOverrideFileSettings GetFromFile()
        {
            try
            {
                var configOverrideFileLocator =  new FileTypesLocator(FileTypes.DeviceConfigOverride, false); 
              
                var configOverridePath = configOverrideFileLocator.FullPath;

                if (File.Exists(configOverridePath))
                {
                    Log.Write(Log.Type.Debug, "Loading device config override from file");
                    return XmlReaderSafe.ReadFromXmlFile<DeviceConfigOverrideFileSettings>(configOverridePath);
                }
            }
            catch (Exception e)
            {
                Log.Write(e.Message);
            }
            
            return new DeviceConfigOverrideFileSettings();
        }
    }
}
