/*
 * Codes naming camera health items, grouped by high nibble: 0x0_ for version and serial items,
 * 0x1_ for voltage, current and temperature monitors, 0x2_ for status and flag words, and 0x3_ for
 * drawer speeds and pattern checks. The serial number and pattern check are each split into low
 * and high codes.
 */
namespace ToolControlHardware.Communication.Commands
{
    public enum CameraHealthCodes
    {
        Reserved = 0x00,
        FirmwareVersion = 0x01,
        SerialNumberLSB = 0x02,
        SerialNumberMSB = 0x03,
        BoardVersion = 0x04,
        C3_3VMonitor = 0x10,
        C1_8VMonitor = 0x11,
        C1_2VMonitor = 0x12,
        CameraVDDMonitor = 0x13,
        CameraVAAMonitor = 0x14,
        CameraVCCTOMonitor = 0x15,
        C3_3VCurrentMonitorHigh = 0x16,
        C1_2VDSPMonitor = 0x17,
        Temperature = 0x18,
        CameraStatusLow = 0x20,
        CameraStatusHigh = 0x21,
        DrawerTrainingStatus = 0x22,
        SyncTestFlags = 0x23,
        OptionEnableFlags = 0x24,
        DrawerOpenSpeed = 0x30,
        DrawerCloseSpeed = 0x31,
        PatternCheckLow = 0x32,
        PatternCheckHigh = 0x33,
    }
}
