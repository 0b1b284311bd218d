/*
 * Holds the fixed description of one kind of device: its default part number and text, location
 * type, battery setup, hardware generation, camera count and whether it is an emulator. The
 * constructor sets every value once, and each property is read-only after that.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    public class DeviceInfo
    {
        public enum HardwareVersionTypes
        {
            Gen1,
            Hybrid_Gen1_Gen2,
            Gen2,
            Gen3,
            Gen3b,
            Gen4,
            Dralanix,
            NoHardware,
            PiBoard
        }

        public string DefaultPartNumber { get; }
        public string DefaultDescription { get; }
        public LocationTypes Type { get; }
        public BatteryControlConfig BatteryConfig { get; }
        public int NumCameras { get; }
        public HardwareVersionTypes HardwareVersion { get; }
        public bool IsEmulator { get; }

        /// <summary>
        /// If callers leave out the last two arguments, the camera count is 0 and the emulator flag
        /// is false.
        /// </summary>
        public DeviceInfo(string partnumber, string description, LocationTypes type, BatteryControlConfig batteryConfiguration, HardwareVersionTypes hardwareVersion, int numCameras = 0, bool isEmulator = false)
        {
            DefaultPartNumber = partnumber;
            DefaultDescription = description;
            Type = type;
            BatteryConfig = batteryConfiguration;
            NumCameras = numCameras;
            HardwareVersion = hardwareVersion;
            IsEmulator = isEmulator;
        }
    }
}
