using System;
using System.IO;
using Newtonsoft.Json;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// The web camera chosen on this computer, kept as JSON in the camera preferences file.
    /// </summary>
    [Serializable]
    public class CamPreferences
    {
        public CamPreferences(int preferredCamIndex)
        {
            PreferredCamIndex = preferredCamIndex;
        }

        public int PreferredCamIndex { get; set; }

        /// <summary>
        /// Null when the file does not exist; throws when it cannot be read.
        /// </summary>
        public static CamPreferences LoadFromFile()
        {
            var locator = new FileTypesLocator(FileTypes.CameraPreferences);
            if (!File.Exists(locator.FullPath))
                return null;
            return JsonConvert.DeserializeObject<CamPreferences>(File.ReadAllText(locator.FullPath));
        }

        public void WriteToFile()
        {
            var locator = new FileTypesLocator(FileTypes.CameraPreferences);
            locator.CreateDirectoryIfDoesNotExist();
            File.WriteAllText(locator.FullPath, JsonConvert.SerializeObject(this, Formatting.None));
        }
    }
}
