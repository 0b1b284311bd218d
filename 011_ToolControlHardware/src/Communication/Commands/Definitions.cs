namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// Enum of the errors reported in the error state.
    /// </summary>
    public enum ReportErrorStateErrors
    {
        /// <summary>
        /// Zero is held back, so a default-initialized value never reads as a real failure.
        /// </summary>
        Reserved = 0,
        LockFailure,
        UnlockFailure,
        SpontaneousUnlock,
        SpontaneousLock,
        CameraUnresponsive,
        SMBusCommError
    }


    /// <summary>
    /// Enum of the SMBus Communication failures.
    /// </summary>
    public enum SMBusCommErrorCodes
    {
        Reserved = 0,

        Charger1 = 1,
        Charger2 = 2,
        Charger3 = 3,
        ChargerUPS = 4,

        /// <summary>
        /// Batteries start at 17, leaving a gap after the chargers so the two groups stay apart in
        /// one code space.
        /// </summary>
        Battery1 = 17,
        Battery2 = 18,
        Battery3 = 19,
        Battery4 = 20,
        Battery5 = 21,
        Battery6 = 22,
        BatteryUPS01 = 23,
        BatteryUPS02 = 24
    }

    /// <summary>
    /// Constants and enums for SetCameraPowerState command data fields
    /// </summary>
    public static class SetCameraPowerStateDataFields
    {
        /// <summary>
        /// This data field indicates "Apply settings to all cameras"
        /// </summary>
        public const int APPLY_TO_ALL_CAMERAS = 0xFF;

        /// <summary>
        /// Values start at 1, so a zero data byte matches no mode.
        /// </summary>
        public enum SetCameraPowerStateMode
        {
            Sleep = 1,
            On = 2,
            Off = 3
        }
    }

    /// <summary>
    /// Enum of the various modes for the system. Commands, functions, and behaviors are different depending on the mode.
    /// </summary>
    public enum SystemModes
    {
        /// <summary>
        /// Production is zero, so a default-initialized mode is Production.
        /// </summary>
        Production = 0,
        MaintenanceUnlocked = 1,
        MaintenanceLocked = 2,
        Suspend = 3,
        Sleep = 4,
        Powerdown = 5,
        Debug = 6,

        /// <summary>
        /// Flag bit added to the mode byte while a mode change is still pending.
        /// </summary>
        PendingMode = 0x80
    }
}
