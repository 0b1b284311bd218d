/*
 * IsLockedMode treats only Production and MaintenanceUnlocked as unlocked. MaintenanceLocked,
 * Suspend, Sleep and Powerdown count as locked, and any other value throws
 * NotImplementedException.
 */
using System;

namespace ToolControlHardware.Communication.Commands
{
    public static class SystemModesExtensions
    {
        public static bool IsLockedMode(this SystemModes mode)
        {
            switch (mode)
            {
                case SystemModes.Production:
                case SystemModes.MaintenanceUnlocked:
                    return false;
                case SystemModes.MaintenanceLocked:
                case SystemModes.Suspend:
                case SystemModes.Sleep:
                case SystemModes.Powerdown:
                    return true;
            }

            throw new NotImplementedException();
        }
    }
}
