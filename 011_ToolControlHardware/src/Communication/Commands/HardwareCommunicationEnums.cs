using System;

namespace ToolControlHardware.Communication.Commands
{
    /// <summary>
    /// Address ranges by board kind: 0x01 is the lock board, 0x1N are cameras, 0x2N are the battery
    /// board and its batteries, and 0x30 is the PC.
    /// </summary>
    public enum PeripheralIds
    {
        LockBoard = 0x01,
        Camera01 = 0x11,
        Camera02 = 0x12,
        Camera03 = 0x13,
        Camera04 = 0x14,
        Camera05 = 0x15,
        Camera06 = 0x16,
        BatteryControlBoard = 0x20,
        Battery01 = 0x21,
        Battery02 = 0x22,
        Battery03 = 0x23,
        Battery04 = 0x24,
        Battery05 = 0x25,
        Battery06 = 0x26,
        BatteryUPS01 = 0x27,
        BatteryUPS02 = 0x28,
        PC_Motherboard = 0x30,
    }

    /// <summary>
    /// These numbers differ from PeripheralIds for the same board; cameras, for example, are 2 to 7
    /// here, so convert between the two enums explicitly.
    /// </summary>
    public enum HardwareResponseBoardIds
    {
        LockBoard = 0,
        PC_Motherboard = 1,
        Camera01 = 2,
        Camera02 = 3,
        Camera03 = 4,
        Camera04 = 5,
        Camera05 = 6,
        Camera06 = 7,
        BatteryControlBoard = 0x20,
        CameraBootloader = 0xF0,
    }

    public enum PeripheralHealthCodes
    {
        Reserved = 0x00,
        FirmwareVersion = 0x01,
        SystemClockRegister = 0x02,
        Temperature = 0x18,
        ChargeLevel = 0x19,
        ChargeCapacity = 0x1A,
        BatteryVoltage = 0x1B,
        BatteryCurrent = 0x1C,
        StatusLow = 0x20,
        StatusHigh = 0x21,
        SafetyStatus = 0x22,
        ChargingStatus = 0x23,
        HardwareVersion = 0x40,
        ManufactureDate = 0x41,
        SerialNumber = 0x42,
    }

    /// <summary>
    /// A status byte returned by boards. 0xFF is the catch-all for codes not handled.
    /// </summary>
    public enum HardwareResponseCodes
    {
        Success = 0x00,
        BadParameter = 0x09,
        TooShort = 0x10, //              Packet too short for received command
        WrongHeader = 0x11, //           Sync pattern doesn't match
        WrongSize = 0x12, //             Size argument doesn't match size of expected command
        BadChecksum = 0x13, //           Packet checksum error...likely indicates a problem with cable
        BadCommand = 0x14, //            Command not supported for this device
        BadData = 0x15, //               Command supported, but unsupported in rest of packet
        FlashError = 0x16,
        CameraObstructed = 0x17,
        VelocityError = 0x18,
        CameraFault = 0x19,
        LightingError = 0x1A,
        LockFailure = 0x1B,
        [Obsolete] LockOverride = 0x1C,
        IllegalContext = 0x1D, //    Called a command in a mode where that command can't be called
        NonBootMode = 0x1E, //           Called flash erase or program commands before mode change to update mode
        StateChangeFailure = 0x1F, //    State or Mode change failure, retry later
        Busy = 0x20, //                  Device currently busy with internal operation
        LockBoardTimeout = 0x21,
        [Obsolete] LockReleased = 0x22,
        UnlockFailed = 0x23,
        CommFailure = 0x24,
        BoxUnlocked = 0x25,
        BoxLocked = 0x26,
        NotSupported = 0x27,
        CameraSleepFailed = 0x28,
        CameraWakeFailed = 0x29,
        SwitchSleepFailed = 0x2a,
        SwitchWakeFailed = 0x2b,
        HandlerCreateFailed = 0x2c,
        InvalidVersion = 0x2D,
        InvalidFlashKey = 0x2E,
        OutsideValidBounds = 0x2F,
        FailedToTakeImage = 0x30,
        Unhandled = 0xFF,
        MotorEnableFailed = 0x31,
        Fail = 0x32,
        SetupError = 0x33
    }
}
