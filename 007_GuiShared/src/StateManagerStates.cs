namespace GuiShared
{
    /// <summary>
    /// States of a device state manager. eDeviceReserved and eDeviceLowPower are requested states:
    /// the device decides in EnterDeviceReservedMode whether it takes them.
    /// </summary>
    public enum StateManagerStates
    {
        InitializingHardware,
        InitHardwareFailed,
        Idle,
        LoggingIn,
        TerminalSessionActive,
        ActiveSessionLoggingOut,
        PermissionCheckFailedLogOut,
        WaitingForFrontDoorClose,
        FatalErrorShuttingDown,
        eDeviceReserved,
        eDeviceLowPower,
    }
}
