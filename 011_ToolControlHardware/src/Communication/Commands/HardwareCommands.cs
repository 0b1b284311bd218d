/*
 * Numeric codes that tag each hardware message. EE_CommandWrapper.CreateEECommand writes a code as
 * its low two bytes, low byte first, and every value here fits in 16 bits, up to 0xFFFE. Members
 * marked Obsolete with error set to true cause a compile error wherever they are referenced, so
 * their numbers stay taken but unusable. The code sequence has gaps, such as 0x0018, 0x29 and the
 * jump from 0x36 to 0x59. The boot-loader response codes are not the request code with 0x8000 set:
 * GetBootStatus 0x59 pairs with ReportBootStatus 0x8051.
 */
using System;

namespace ToolControlHardware.Communication.Commands
{
    public enum HardwareCommands
    {
        Reserved = 0x0000,

        DrawerROIData = 0x0001,
        SetSystemMode = 0x0002,
        TrainDrawerROIs = 0x0003,
        DefineROI = 0x0004,

        BoxStatus = 0x0005,
        LockBox = 0x0006,

        SetCameraPowerState = 0x0007,
        CameraHealth = 0x0008,
        LockBoardHealth = 0x0009,
        BadDrawerScanFault = 0x000A,

        CameraEcho = 0x000B,

        TakeImage = 0x000C,
        /// <summary>
        /// The true argument turns any use of this member into a compile error instead of a
        /// warning.
        /// </summary>
        [Obsolete("Available on camera but not used", true)] DewarpData = 0x000D,
        [Obsolete("Obsolete", true)] RCPData = 0x000E,
        [Obsolete("Obsolete", true)] TakeCalibrationImage = 0x000F,
        ArchiveImage = 0x0010,
        SetSystemLEDs = 0x0011,
        SendCalData = 0x0012,
        BurnCameraWindowData = 0x0013,
        SetCameraID = 0x0014,
        SetSystemConfiguration = 0x0015,
        SetCameraDrawerData = 0x0016,
        SetCanvasOffsets = 0x0017,
        /// <summary>
        /// No member is declared for 0x0018 between SetCanvasOffsets and this code.
        /// </summary>
        ArchiveImageTransferComplete = 0x0019,
        SetAuditImageOptions = 0x001A,
        SetCameraDebugOptions = 0x001B,
        ToolHistogramBitmap = 0x001C,
        SetOperationalOptions = 0x001D,
        [Obsolete("Replaced with ReportDewarpTableAverages", true)] ReportDewarpTable = 0x001E,
        ReportCalibrationData = 0x001F,
        ArchiveJPEG = 0x0020,
        SetSerialNumber = 0x0021,
        CameraShutdown = 0x0022,
        HardwareTest = 0x0023,
        SetCutInValues = 0x0024,
        RequestBatteryControlStatus = 0x25,
        BatteryControlStatusResponse = 0x26,
        ReadChargerRegister = 0x27,
        [Obsolete("in camera code, but doesn't look like it works", true)] ReacquireDotLocation = 0x28,
        /// <summary>
        /// No member is declared for 0x29.
        /// </summary>
        SetPowerState = 0x2A,
        FrontButtonPress = 0x2B, // 43
        BatteryEjectMode = 0x2C, // 44
        RequestLockStatus = 0x2D, // 45
        SetLockSwitchCount = 0x2E, // 46
        DoorStatus = 0x2F, // 47
        RelayState = 0x30, // 48
        [Obsolete("never used", true)] SetTagParameters = 0x31, // 49
        ReportTagData = 0x32, // 50
        ReportErrorState = 0x33, // 51
        ReportDewarpTableAverages = 0x34, // 52
        SendDewarpTableAverages = 0x35, // 53
        GetCameraStitchDebugInfo = 0x36, // 54
        GetBootStatus = 0x59,
        FlashErase = 0x5A,
        FlashProgram = 0x5B,
        BootLoaderExecute = 0x5C,
        SelfUpdate = 0x5D,
        [Obsolete("obsolete", true)] SendImage = 0x0104,
        /// <summary>
        /// The four response codes 0x8051–0x8054 follow the order of the requests 0x59–0x5C, each
        /// offset by 0x7FF8.
        /// </summary>
        ReportBootStatus = 0x8051, // Response to GetBootStatus
        FlashEraseResponse = 0x8052, // Response to FlashErase
        FlashProgramResponse = 0x8053, // Response to FlashProgram
        BootLoaderExecuteResponse = 0x8054, // Response to BootLoaderExecute

        /// <summary>
        /// The block 0xDEAD–0xDEB3 is contiguous, running through the TorqCheck codes.
        /// </summary>
        DralaNixCmd = 0xDEAD,
        PortalControlSendRequest = 0xDEAE,
        PortalControlSend = 0xDEAF,
        PortalControlRead = 0xDEB0,
        PortalControlAck = 0xDEB1,

        TorqCheckSend = 0xDEB2,
        TorqCheckRead = 0xDEB3,

        ResponseCmd = 0xFFFE,

        /// <summary>
        /// Camera messages that have no code of their own above.
        /// </summary>
        Heartbeat = 0xFFF0,
        /// <summary>
        /// These two codes sit below ResponseCmd 0xFFFE numerically even though they are declared
        /// after it, and declaration order does not change their values.
        /// </summary>
        RESPONSE_SPONTANEOUS_MSG = 0xFFF1
    }
}
