namespace ToolControlSystem.Enums
{
    public static class FileTypesExtensions
    {
        /// <summary>
        /// The software updates a service hands out.
        /// </summary>
        public static bool IsValidSoftwareUpdateType(this FileTypes type)
        {
            switch (type)
            {
                case FileTypes.UpdateAdminClient:
                case FileTypes.UpdateAdminClientLocalUser:
                case FileTypes.UpdateDevice:
                case FileTypes.UpdateLockerHub:
                case FileTypes.UpdatePortal:
                case FileTypes.UpdateToolCrib:
                case FileTypes.UpdateKeylessEntry:
                case FileTypes.UpdateLockBoardLinux:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The software updates installed with the Windows installer (msiexec); the lock board's
        /// Linux update is not one of them.
        /// </summary>
        public static bool IsWindowsInstallerSoftwareUpdateType(this FileTypes type)
        {
            return type.IsValidSoftwareUpdateType() && type != FileTypes.UpdateLockBoardLinux;
        }

        /// <summary>
        /// Files kept once per drawer, TypeIndex being the drawer number.
        /// </summary>
        public static bool IsDrawerIndexed(this FileTypes type)
        {
            switch (type)
            {
                case FileTypes.FoamFile:
                case FileTypes.FoamFileAligned:
                case FileTypes.FoamFileNew:
                case FileTypes.TrainedDrawerImage:
                case FileTypes.DrawerData:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The device data files of a device with the given hardware that are saved on the service
        /// when the device joins it, and restored from there: the drawer and camera files of a
        /// toolbox, the preferences of a locker hub, and the device parameters of every device.
        /// </summary>
        public static bool IsBackedUpFromDevice(this FileTypes type, DeviceHardwareTypes hardware)
        {
            bool isToolbox = hardware == DeviceHardwareTypes.Toolbox || hardware == DeviceHardwareTypes.EmulatorToolbox;
            bool isLockerHub = hardware == DeviceHardwareTypes.LockerHub || hardware == DeviceHardwareTypes.EmulatorLockerHub;
            switch (type)
            {
                case FileTypes.DeviceParameters:
                    return true;
                case FileTypes.CameraCalibrationData:
                    return isToolbox;
                case FileTypes.LockerHubPreferences:
                    return isLockerHub;
                default:
                    return isToolbox && type.IsDrawerIndexed();
            }
        }
    }
}
