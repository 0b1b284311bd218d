/*
 * Classifies each CameraCommands value with a switch per question: whether IsPassthroughToPc
 * holds, whether it is a system mode, whether it changes drawer state, whether the front LEDs are
 * on, and which drawer number it carries. Each switch lists every enum member by hand. Any value
 * not listed, such as an integer cast to the enum, falls out of the switch and throws
 * NotImplementedException. A new CameraCommands member therefore has to be added to all five
 * switches, or every one of them will throw for it. GetDrawerStateData also throws
 * NotSupportedException for members that carry no drawer, so IsDrawerStateChange is the test to
 * make before calling it.
 */
namespace ToolControlHardware.Communication.Commands
{
    public static class CammeraCommunicationExtensions
    {
        /// <summary>
        /// Returns true only for HardwareCommand_CameraHealth and
        /// HardwareCommand_BadDrawerScanFault. Example: (CameraCommands)9 is not a member, so it
        /// reaches the final throw instead of returning false.
        /// </summary>
        public static bool IsPassthroughToPc(this CameraCommands cmd)
        {
            switch (cmd)
            {
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                // HardwareCommand_SetCameraPowerState is grouped with the false cases here, unlike
                // the other two hardware commands.
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                // RequestMode sits between the two drawer runs numerically but is handled like the
                // drawer and mode codes here.
                case CameraCommands.RequestMode:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return false;
                // These are the only two members for which the method returns true.
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                    return true;
            }

            // Reached only for values that match no member, because every member returns above.
            // ToString on such a value gives its number, e.g. "9".
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Returns true exactly for the six codes 0 to 5 and false for every other member.
        /// </summary>
        public static bool IsSystemMode(this CameraCommands cmd)
        {
            switch (cmd)
            {
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                    return true;
                // The hardware commands are grouped here with the drawer codes and RequestMode as
                // non-modes.
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.RequestMode:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return false;
            }

            // Reached only for unlisted values; for any declared member the method returns before
            // this point.
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Returns true for DrawerClosed and all 28 drawer-open codes (1 + 14 + 14 = 29 members).
        /// These are the same members for which GetDrawerStateData returns a number instead of
        /// throwing.
        /// </summary>
        public static bool IsDrawerStateChange(this CameraCommands cmd)
        {
            switch (cmd)
            {
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return true;
                // False also covers RequestMode, although it lies numerically inside the drawer
                // code range from 0x10 to 0x9E.
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.RequestMode:
                    return false;
            }

            // Reached only for values that are not declared members.
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Returns true only for the fourteen LEDs-on codes 0x91–0x9E. DrawerClosed, the LEDs-off
        /// codes and every non-drawer command all give false, so a false result does not by itself
        /// mean a drawer is open with its LEDs off.
        /// </summary>
        public static bool IsFrontLedsOn(this CameraCommands cmd)
        {
            switch (cmd)
            {
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.DrawerClosed:
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.RequestMode:
                    return false;
                // These fourteen members all have bit 0x80 set, and they are the only members that
                // do.
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return true;
            }

            // Reached only for values that are not declared members.
            throw new System.NotImplementedException(cmd.ToString());
        }

        /// <summary>
        /// Maps a drawer code to a byte: 0 for closed and 1–14 for the open drawer. The LEDs-off
        /// and LEDs-on codes for the same drawer give the same number. Example:
        /// DrawerOpen05_FrontLedsOff (0x15) and DrawerOpen05_FrontLedsOn (0x95) both return 5. That
        /// is the code minus 0x10 for DrawerClosed and the LEDs-off run, or minus 0x90 for the
        /// LEDs-on run, though the switch lists each case instead of computing it.
        /// </summary>
        public static byte GetDrawerStateData(this CameraCommands cmd)
        {
            switch (cmd)
            {
                case CameraCommands.DrawerClosed:
                    // Closed maps to 0, so 0 is never a drawer number.
                    return 0;
                case CameraCommands.DrawerOpen01_FrontLedsOff:
                case CameraCommands.DrawerOpen01_FrontLedsOn:
                    return 1;
                case CameraCommands.DrawerOpen02_FrontLedsOff:
                case CameraCommands.DrawerOpen02_FrontLedsOn:
                    return 2;
                case CameraCommands.DrawerOpen03_FrontLedsOff:
                case CameraCommands.DrawerOpen03_FrontLedsOn:
                    return 3;
                case CameraCommands.DrawerOpen04_FrontLedsOff:
                case CameraCommands.DrawerOpen04_FrontLedsOn:
                    return 4;
                case CameraCommands.DrawerOpen05_FrontLedsOff:
                case CameraCommands.DrawerOpen05_FrontLedsOn:
                    return 5;
                case CameraCommands.DrawerOpen06_FrontLedsOff:
                case CameraCommands.DrawerOpen06_FrontLedsOn:
                    return 6;
                case CameraCommands.DrawerOpen07_FrontLedsOff:
                case CameraCommands.DrawerOpen07_FrontLedsOn:
                    return 7;
                case CameraCommands.DrawerOpen08_FrontLedsOff:
                case CameraCommands.DrawerOpen08_FrontLedsOn:
                    return 8;
                case CameraCommands.DrawerOpen09_FrontLedsOff:
                case CameraCommands.DrawerOpen09_FrontLedsOn:
                    return 9;
                case CameraCommands.DrawerOpen10_FrontLedsOff:
                case CameraCommands.DrawerOpen10_FrontLedsOn:
                    return 10;
                case CameraCommands.DrawerOpen11_FrontLedsOff:
                case CameraCommands.DrawerOpen11_FrontLedsOn:
                    return 11;
                case CameraCommands.DrawerOpen12_FrontLedsOff:
                case CameraCommands.DrawerOpen12_FrontLedsOn:
                    return 12;
                case CameraCommands.DrawerOpen13_FrontLedsOff:
                case CameraCommands.DrawerOpen13_FrontLedsOn:
                    return 13;
                case CameraCommands.DrawerOpen14_FrontLedsOff:
                case CameraCommands.DrawerOpen14_FrontLedsOn:
                    return 14;
                // Known members that carry no drawer reach this group.
                case CameraCommands.SystemMode_Production:
                case CameraCommands.SystemMode_MaintenanceUnlocked:
                case CameraCommands.SystemMode_MaintenancLocked:
                case CameraCommands.SystemMode_Suspend:
                case CameraCommands.SystemMode_Sleep:
                case CameraCommands.SystemMode_Powerdown:
                case CameraCommands.HardwareCommand_SetCameraPowerState:
                case CameraCommands.HardwareCommand_CameraHealth:
                case CameraCommands.HardwareCommand_BadDrawerScanFault:
                case CameraCommands.RequestMode:
                    // NotSupportedException marks a declared member that has no drawer number.
                    // This keeps it apart from an undeclared value, which gets the
                    // NotImplementedException below.
                    throw new System.NotSupportedException(cmd.ToString());
            }

            // Reached only for values that are not declared members.
            throw new System.NotImplementedException(cmd.ToString());
        }
    }
}
