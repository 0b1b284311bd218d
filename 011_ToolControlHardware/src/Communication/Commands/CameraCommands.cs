/*
 * Holds command codes for a camera: system modes 0–5, hardware commands 7, 8 and 10, a
 * drawer-closed code 0x10, RequestMode 0x30, and two runs of fourteen drawer-open codes. Members
 * without an explicit value take the previous value plus one.
 */
namespace ToolControlHardware.Communication.Commands
{
    public enum CameraCommands
    {
        SystemMode_Production = 0,
        SystemMode_MaintenanceUnlocked = 1,
        SystemMode_MaintenancLocked = 2,
        SystemMode_Suspend = 3,
        SystemMode_Sleep = 4,
        SystemMode_Powerdown = 5,

        HardwareCommand_SetCameraPowerState = 7,
        HardwareCommand_CameraHealth = 8,
        HardwareCommand_BadDrawerScanFault = 10,

        DrawerClosed = 0x10,
        /// <summary>
        /// This implicit run covers 0x11 for drawer 1 through 0x1E for drawer 14.
        /// </summary>
        DrawerOpen01_FrontLedsOff,
        DrawerOpen02_FrontLedsOff,
        DrawerOpen03_FrontLedsOff,
        DrawerOpen04_FrontLedsOff,
        DrawerOpen05_FrontLedsOff,
        DrawerOpen06_FrontLedsOff,
        DrawerOpen07_FrontLedsOff,
        DrawerOpen08_FrontLedsOff,
        DrawerOpen09_FrontLedsOff,
        DrawerOpen10_FrontLedsOff,
        DrawerOpen11_FrontLedsOff,
        DrawerOpen12_FrontLedsOff,
        DrawerOpen13_FrontLedsOff,
        DrawerOpen14_FrontLedsOff,

        RequestMode = 0x30,
        /// <summary>
        /// 0x91 is 0x11 with bit 0x80 set, so each LEDs-on code is its drawer's LEDs-off code OR
        /// 0x80, ending at 0x9E for drawer 14.
        /// </summary>
        DrawerOpen01_FrontLedsOn = 0x91,
        DrawerOpen02_FrontLedsOn,
        DrawerOpen03_FrontLedsOn,
        DrawerOpen04_FrontLedsOn,
        DrawerOpen05_FrontLedsOn,
        DrawerOpen06_FrontLedsOn,
        DrawerOpen07_FrontLedsOn,
        DrawerOpen08_FrontLedsOn,
        DrawerOpen09_FrontLedsOn,
        DrawerOpen10_FrontLedsOn,
        DrawerOpen11_FrontLedsOn,
        DrawerOpen12_FrontLedsOn,
        DrawerOpen13_FrontLedsOn,
        DrawerOpen14_FrontLedsOn,
    }
}
